using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Tests.Support;

namespace Sydenor.Tests.Jobs.Dashboard
{
    /// <summary>
    /// One run of a dashboard job: the server stand-in and the app from a typed login (Anna's unless another rider's is given), the
    /// job's commands, then quit.
    /// Shows holds the player's show blocks in order, each as its lines; Server what the stand-in printed.
    /// </summary>
    public sealed class DashboardRun
    {
        public List<string> Lines { get; }
        public List<string> Server { get; }
        public List<List<string>> Shows { get; }

        /// <summary>
        /// After the login the startup queue shows the trainer check, then the new user's tour; both are closed.
        /// </summary>
        private static readonly string[] StartupScreensClosed = { "wait 5", "click CloseButton", "click closeTutorialButton", "wait 1" };

        public DashboardRun(params string[] commands) : this(Array.Empty<string>(), commands) { }

        /// <summary>
        /// The player started with these arguments after its data folder (a deep link, as Windows starts the app for one).
        /// </summary>
        public DashboardRun(string[] arguments, params string[] commands) : this(("anna@example.com", "anna-rides-1"), arguments, commands) { }

        public DashboardRun((string Email, string Password) rider, params string[] commands) : this(rider, Array.Empty<string>(), commands) { }

        private DashboardRun((string Email, string Password) rider, string[] arguments, string[] commands)
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            player.Arguments.AddRange(arguments);
            Lines = player.Run(TimeSpan.FromSeconds(300),
                PlayerRun.LogIn(rider.Email, rider.Password).Concat(StartupScreensClosed).Concat(commands).Append("quit").ToArray());
            Server = servers.Lines.ToList();
            Shows = new List<List<string>>();
            // Under an overlay screen (the ride settings) a show prints the screens below it too: only the top one counts here.
            bool screenShown = false, below = false;
            foreach (var line in Lines)
            {
                if (line.EndsWith("PLAYER > show")) screenShown = below = false;
                if (!line.Contains(" PLAYER show")) continue;
                if (line.Contains(" PLAYER show ") && !line.Contains(" PLAYER show  "))
                {
                    var toast = line.EndsWith(" PLAYER show toast");
                    below = !toast && screenShown;
                    screenShown |= !toast;
                    if (!below) Shows.Add(new List<string>());
                }

                if (!below) Shows.LastOrDefault()?.Add(line);
            }
        }

        /// <summary>
        /// The quoted texts of a show block, in order.
        /// </summary>
        public List<string> Texts(int show) => Shows[show].Where(l => l.EndsWith("\"")).Select(l => l.Substring(l.IndexOf('"')).Trim('"')).ToList();

        public string All => string.Join(Environment.NewLine, Lines.Concat(Server));
    }
}
