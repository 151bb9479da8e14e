/*
 * Command-line entry: turns the server arguments into a synchronizer setup and awaits one
 * synchronization. It then reports the offset and how many servers answered, and lists each reply.
 * The exit code is 2 without arguments, 1 when synchronization throws, and 0 otherwise.
 */
using System;
using MPCommon.Ntp;

// Synchronizes against the NTP servers named on the command line and prints the offset and each reply.
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: NtpExample <ntp server> [<ntp server> ...]");
    return 2;
}

// The request count is the number of servers given, so three server arguments set it to 3.
var setup = new NtpSynchronizerSetupBuilder().WithNtpServers(args).WithRequestCount((uint)args.Length).Build();
var synchronizer = new NtpSynchronizerAsync(setup);
try
{
    var offset = await synchronizer.SynchronizeAsync();
    Console.WriteLine($"Offset: {offset.TotalMilliseconds:0.###} ms from {synchronizer.ResponsesCount} of {args.Length} servers");
}
catch (Exception e)
{
    Console.Error.WriteLine($"Synchronization failed: {e.Message}");
    return 1;
}

foreach (var reply in synchronizer.GetResponseDetails())
{
    Console.WriteLine($"Reply: offset {reply.Offset.TotalMilliseconds:0.###} ms, precision {reply.Precision}, received {reply.ReceiveTimestamp:O}, transmitted {reply.TransmitTimestamp:O}");
}
return 0;
