using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Tests.Support;

namespace Sydenor.Tests.Jobs.Multiplayer
{
    /// <summary>
    /// One run of a job with others: the server stand-in, the room server stand-in (in this process, on the room address the
    /// BFF stand-in gives, UDP 127.0.0.1:5014) and two players side by side, Anna and Ben, each from a typed login to the
    /// dashboard, then the job's commands, then quit. Room holds what the room server printed.
    /// </summary>
    public sealed class RoomRun
    {
        public List<string> Anna { get; }
        public List<string> Ben { get; }
        public List<string> Server { get; }
        public List<string> Room { get; }

        // Ben's start-up brings the reverse trial, the day's plan and his global challenge reward after the tutorial.
        private static readonly string[] BenStartup = { "click closeButton", "wait 2", "click CloseButton", "wait 8", "click continueButton", "wait 2" };

        public RoomRun(string[] anna, string[] ben, string benLink = null)
        {
            using var servers = AppServersProcess.Start();
            var room = new StringWriter();
            using (var roomServer = new RoomServer.Server(TextWriter.Synchronized(room)))
            using (var annaPlayer = new PlayerRun())
            using (var benPlayer = new PlayerRun())
            {
                roomServer.Start(5014);
                if (benLink != null) benPlayer.Arguments.Add(benLink);
                var annaRun = Task.Run(() => annaPlayer.Run(TimeSpan.FromSeconds(200), LogIn("anna@example.com", "anna-rides-1").Concat(anna).Append("quit").ToArray()));
                var benRun = Task.Run(() => benPlayer.Run(TimeSpan.FromSeconds(200), LogIn("ben@example.com", "ben-rides-2").Concat(benLink == null ? BenStartup : BenStartup.Take(4)).Concat(ben).Append("quit").ToArray()));
                Anna = annaRun.Result;
                Ben = benRun.Result;
            }

            Server = servers.Lines.ToList();
            Room = room.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// A typed login from a first start (the email check answers before the password is typed), past the sensor check
        /// and the tutorial.
        /// </summary>
        private static IEnumerable<string> LogIn(string email, string password) => new[]
        {
            "click signInButton", $"type EmailInput {email}", "click LoginButton", "wait 2", $"type PasswordInput {password}", "click LoginButton",
            "wait 5", "click CloseButton", "wait 2", "click closeTutorialButton", "wait 2"
        };

        public string All => string.Join(Environment.NewLine, Anna.Concat(Ben).Concat(Server).Concat(Room));
    }
}
