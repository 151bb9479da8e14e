using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Issue24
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

            // Then the routes tab, which the app asks the server for with the token it has by then.
            player.Run(TimeSpan.FromSeconds(120), LogIn.Concat(new[] { "wait 12", "click CloseButton", "click closeTutorialButton", "click RoutesButton", "quit" }).ToArray());

            var lines = servers.Lines.ToList();
            // The password grant, then at least two renewals with the refresh token.
            Assert.True(lines.Count(l => l.Contains("api POST /oauth/token 200")) >= 3, string.Join(Environment.NewLine, lines));
            var lastToken = lines.FindLastIndex(l => l.Contains("/oauth/token"));
            Assert.Contains(lines.Skip(lastToken), l => l.Contains("bff GET /arapp-bff/content?path=DashboardScreen&active-tab=RouteTab 200"));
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
            var run = Task.Run(() => player.Run(TimeSpan.FromSeconds(150), LogIn.Concat(new[] { "wait 40", "quit" }).ToArray()));
            try
            {
                Assert.True(servers.WaitForLine(l => l.Contains("events-hub connected: user rider-anna"), TimeSpan.FromSeconds(60)));
                servers.Dispose();
                Thread.Sleep(TimeSpan.FromSeconds(12));
                servers = AppServersProcess.Start();
                var lines = run.Result;

                var offline = lines.FindIndex(l => l.Contains("Network status: Connected -> ReachableNotConnected"));
                var online = lines.FindIndex(l => l.Contains("Network status: ReachableNotConnected -> Connected"));
                Assert.True(offline >= 0 && online > offline, string.Join(Environment.NewLine, lines));
                Assert.Contains(lines.Skip(online), l => l.Contains("[Hub:ServerEventHub, HubState: Connected] - Connected"));
            }
            finally
            {
                servers.Dispose();
            }
        }

        [Fact]
        public void Screens_buttons_and_logins_reach_the_analytics_collector()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            player.Run(TimeSpan.FromSeconds(120), "click signInButton", "type EmailInput anna@example.com", "click LoginButton",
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
        }
    }
}
