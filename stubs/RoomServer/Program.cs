// Starts the room server stand-in (Server.cs) on UDP 127.0.0.1, port 5014 or --port N, until Ctrl+C.
using System;
using System.Threading;
using RoomServer;

var port = args.Length == 2 && args[0] == "--port" ? int.Parse(args[1]) : 5014;
using var server = new Server(Console.Out);
server.Start(port);
Console.WriteLine($"room server stand-in listening on UDP 127.0.0.1:{server.Port}");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.Set();
};
stop.Wait();
