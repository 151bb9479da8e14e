using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Sys
{
    /// <summary>
    /// The app's background work against the server stand-in, from a typed login: tokens, reachability, analytics.
    /// </summary>
    public class BackgroundJobTests
    {
        private static readonly string[] LogIn = PlayerRun.LogIn("anna@example.com", "anna-rides-1");

        /// <summary>
        /// Anna's typed login, then the start-up screens closed (the device check, the new user's tour): the dashboard.
        /// </summary>
        internal static readonly string[] ToDashboard = LogIn.Concat(new[] { "wait 2", "click CloseButton", "click closeTutorialButton" }).ToArray();

        /// <summary>
        /// The stand-in's line of the tour closed, the last of ToDashboard.
        /// </summary>
        internal static bool OnDashboard(string line) => line.Contains("interaction") && line.Contains("extended_tutorial_welcome");

        [Fact]
        public void The_token_is_renewed_before_the_stand_in_lets_it_expire_and_calls_go_on()
        {
            using var servers = AppServersProcess.Start();
            // Five minutes and five seconds: the app renews a token five minutes ahead, so 5 s after each one it gets.
            var tokens = Path.Combine(servers.DataFolder, "tokens.json");
            File.WriteAllText(tokens, Regex.Replace(File.ReadAllText(tokens), "\"accessTokenSeconds\": \\d+", "\"accessTokenSeconds\": 305"));
            using var player = new PlayerRun();
            bool Token(string l) => l.Contains("api POST /oauth/token 200");

            // The dashboard, and the routes tab once the password grant and two renewals with the refresh token came: the app
            // asks the server for it with the token it has by then.
            player.Run(TimeSpan.FromSeconds(120), send =>
            {
                foreach (var command in ToDashboard) send(command);
                Assert.True(PlayerRun.Until(() => servers.Lines.Count(Token) >= 3, TimeSpan.FromSeconds(60)), string.Join(Environment.NewLine, servers.Lines));
                send("click RoutesButton");
                send("quit");
            });

            var lines = servers.Lines.ToList();
            var third = lines.Select((l, i) => (l, i)).Where(x => Token(x.l)).ElementAt(2).i;
            Assert.Contains(lines.Skip(third), l => l.Contains("bff GET /arapp-bff/content?path=DashboardScreen&active-tab=RouteTab 200"));
            Assert.DoesNotContain(lines, l => l.EndsWith(" 401"));
        }

        [Fact]
        public void The_app_goes_offline_when_the_stand_in_stops_and_back_online_when_it_starts_again()
        {
            var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // The ini switch checks the server every 5 s instead of 30.
            Directory.CreateDirectory(Path.Combine(player.Data, "persistent"));
            File.WriteAllText(Path.Combine(player.Data, "persistent", "sydenor_debug.ini"), "ApiCheckingInterval = 5\n");
            try
            {
                var lines = player.Run(TimeSpan.FromSeconds(150), send =>
                {
                    foreach (var command in LogIn) send(command);
                    Assert.True(servers.WaitForLine(l => l.Contains("events-hub connected: user rider-anna"), TimeSpan.FromSeconds(60)));
                    servers.Dispose();
                    servers = null;
                    Assert.True(player.WaitForLine(l => l.Contains("Network status: Connected -> ReachableNotConnected"), TimeSpan.FromSeconds(30)));
                    servers = AppServersProcess.Start();
                    Assert.True(player.WaitForLine(l => l.Contains("Network status: ReachableNotConnected -> Connected"), TimeSpan.FromSeconds(30)));
                    // The server events' hub connects again by itself.
                    Assert.True(servers.WaitForLine(l => l.Contains("events-hub connected: user rider-anna"), TimeSpan.FromSeconds(60)));
                    send("quit");
                });

                var offline = lines.FindIndex(l => l.Contains("Network status: Connected -> ReachableNotConnected"));
                var online = lines.FindIndex(l => l.Contains("Network status: ReachableNotConnected -> Connected"));
                Assert.True(offline >= 0 && online > offline, string.Join(Environment.NewLine, lines));
            }
            finally
            {
                servers?.Dispose();
            }
        }

        [Fact]
        public void Screens_buttons_and_logins_reach_the_analytics_collector_and_the_metrics_the_log()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(120), "click signInButton", "type EmailInput anna@example.com", "click LoginButton",
                "type PasswordInput not-her-password", "click LoginButton", "type PasswordInput anna-rides-1", "click LoginButton", "quit");

            var events = servers.Lines.Where(l => l.Contains("ANALYTICS snowplow ")).Select(l => l.Substring(l.IndexOf("ANALYTICS", StringComparison.Ordinal))).ToList();
            var order = new[]
            {
                events.FindIndex(e => e.StartsWith("ANALYTICS snowplow app_started")),
                events.FindIndex(e => e.Contains("screen_view") && e.Contains("LoginOnboardingScreenBase")),
                events.FindIndex(e => e.Contains("interaction") && e.Contains("\"button_name\":\"signInButton\"")),
                events.FindIndex(e => e.StartsWith("ANALYTICS snowplow login_failed")),
                events.FindIndex(e => e.StartsWith("ANALYTICS snowplow login user=rider-anna")),
            };
            Assert.True(order.All(i => i >= 0) && order.SequenceEqual(order.OrderBy(i => i)), string.Join(Environment.NewLine, events));
            // The metrics go to the app's log: the user's start-up data load, timed.
            Assert.Contains(lines, l => l.Contains("INFO UserContainer: UserContainer | Mandatory data init execution"));
        }
    }
}
