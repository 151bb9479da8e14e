using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using PeldaRia.Configurations;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.User.Model;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Sys
{
    /// <summary>
    /// What the hub stand-in sends (the server's push, the phone's companion-app actions) changes what the app shows.
    /// </summary>
    public class HubJobTests
    {
        /// <summary>
        /// Upper limit on each whole player run; it has to cover the 90-second dashboard wait plus
        /// the 30-second waits after it.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(150);

        private static void Send(string hubPort, string method, string json)
        {
            using var client = new HttpClient();
            client.PostAsync($"http://127.0.0.1:{hubPort}/control/{method}?user=rider-anna", new StringContent(json, Encoding.UTF8)).Result.EnsureSuccessStatusCode();
        }

        // Each look of the dashboard: the lines of one show.
        private static string[][] Looks(System.Collections.Generic.List<string> lines) =>
            string.Join("\n", lines).Split("PLAYER > show").Skip(1).Select(s => s.Split('\n').Where(l => l.Contains("PLAYER show")).ToArray()).ToArray();

        // The status bar's friends count: the last number before its devices and companion button.
        private static string FriendsOnline(string[] look) =>
            look.TakeWhile(l => !l.EndsWith("[click] CompanionButton")).Last(l => System.Text.RegularExpressions.Regex.IsMatch(l, " \"\\d+\"$")).Split(' ').Last();

        [Fact]
        public void A_pushed_friend_status_and_content_update_change_the_dashboard()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            bool Home(string l) => l.Contains("bff GET /arapp-bff/content?path=DashboardScreen&active-tab=HomeTab 200");
            var lines = player.Run(Bound, send =>
            {
                // Once the first look is taken (the start-up screens closed), the server's data changes and it tells the app.
                foreach (var command in BackgroundJobTests.ToDashboard.Append("show")) send(command);
                // Until the echoed show appears, the first look may not be printed yet, and the
                // edits below could leak into it.
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER > show"), TimeSpan.FromSeconds(90)));
                // Baseline count; the later wait needs a count strictly above it, so the initial
                // home load is not mistaken for the re-fetch.
                var homeLoads = servers.Lines.Count(Home);
                // Dan comes online.
                var friends = Path.Combine(servers.DataFolder, "accounts", "rider-anna", "friends.json");
                // Replace turns every "state": 0 entry into 2; the counts asserted below (1 then
                // 2) expect this to bring exactly one more friend online.
                File.WriteAllText(friends, File.ReadAllText(friends).Replace("\"state\": 0,", "\"state\": 2,"));
                var home = Path.Combine(servers.DataFolder, "bff", "content", "path=DashboardScreen", "active-tab=HomeTab.json");
                // Renames the section so the second look can be told from the first; the dashboard
                // shows it upper-cased.
                File.WriteAllText(home, File.ReadAllText(home).Replace("\"Featured routes\"", "\"Featured routes this week\""));
                Send("5012", "FriendStatusUpdated", "[{\"friendFirebaseUID\":\"rider-dan\",\"status\":\"ONLINE\"}]");
                Send("5012", "ContentUpdated", "[{\"addresses\":[{\"path\":\"DashboardScreen\",\"parameters\":{\"active-tab\":\"HomeTab\"}}]}]");
                // An entity name the app has no handler for; its log line is the marker that the
                // last of the three messages was taken.
                Send("5012", "EntityUpdate", "[{\"name\":\"weather-changed\",\"itemId\":\"1\"}]");
                // The home tab asked again, the last message taken: another look.
                Assert.True(PlayerRun.Until(() => servers.Lines.Count(Home) > homeLoads, TimeSpan.FromSeconds(30)));
                // Waiting for this line, not only the re-fetch, makes sure the friend status was
                // also processed before the second show.
                Assert.True(player.WaitForLine(l => l.Contains("weather-changed"), TimeSpan.FromSeconds(30)));
                // "wait 2" gives the refreshed screen time to redraw before it is printed.
                foreach (var command in new[] { "wait 2", "show", "quit" }) send(command);
            });

            var looks = Looks(lines);
            // Exactly two looks, one for each "show" sent.
            Assert.Equal(2, looks.Length);
            Assert.Contains(looks[0], l => l.EndsWith("\"FEATURED ROUTES\""));
            Assert.Contains(looks[1], l => l.EndsWith("\"FEATURED ROUTES THIS WEEK\""));
            // The friends online count in the status bar: Carla, then Carla and Dan.
            Assert.Equal(new[] { "\"1\"", "\"2\"" }, looks.Select(FriendsOnline));
            // The unknown message is only logged, and the run goes on to print the second look.
            Assert.Contains(lines, l => l.Contains("Unable to process incoming message, Name:\"EntityUpdate\"") && l.Contains("weather-changed"));
        }

        [Fact]
        public void A_feature_flag_the_stand_in_turns_on_adds_the_2K_video_quality()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            var lines = player.Run(Bound, send =>
            {
                foreach (var command in BackgroundJobTests.ToDashboard.Concat(new[]
                         { "click MenuButton", "click SettingsButton", "click Graphics", "click VideoQualityButton", "show", "click DropdownBackground" }))
                    send(command);
                // While the settings show, the server turns the flag on and says so; the app asks for the flag again.
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER > click DropdownBackground"), TimeSpan.FromSeconds(90)));
                // The flag is off in the served file until this edit, so the first dropdown is
                // built without 2K.
                var flags = Path.Combine(servers.DataFolder, "bff", "feature-flags.json");
                File.WriteAllText(flags, File.ReadAllText(flags).Replace("\"VideoStream2K\": false", "\"VideoStream2K\": true"));
                // The push only names the flag; the app must ask for its value, which the wait for
                // the POST below confirms.
                Send("5012", "FeatureFlagChanged", "[{\"flagKey\":\"VideoStream2K\"}]");
                Assert.True(servers.WaitForLine(l => l.Contains("bff POST /arapp-bff/feature-flags/VideoStream2K 200"), TimeSpan.FromSeconds(30)));
                // Reopening the dropdown rebuilds its entries with the new flag value.
                foreach (var command in new[] { "wait 2", "click VideoQualityButton", "show", "quit" }) send(command);
            });

            var looks = Looks(lines);
            Assert.Equal(2, looks.Length);
            Assert.Contains(looks[0], l => l.EndsWith("\"1080 (HD)\""));
            Assert.DoesNotContain(looks[0], l => l.EndsWith("\"1440 (2K)\""));
            Assert.Contains(looks[1], l => l.EndsWith("\"1440 (2K)\""));
            Assert.Contains(servers.Lines, l => l.Contains("bff POST /arapp-bff/feature-flags/VideoStream2K 200"));
        }

        [Fact]
        public async Task A_handler_of_the_flag_managers_init_message_reads_the_loaded_flags()
        {
            LaunchDarklyFeatureFlagManager manager = null;
            // Stays null if no background publish happens, and Assert.True(null) then fails.
            bool? read = null;
            // The message's handler runs at once, as a background thread may.
            using var ioc = new TestIoC(Fake<IEventAggregator>.Of((name, _) => name == "PublishOnBackgroundThread" ? read = manager.GetBool(FeatureFlag.VideoStream2K) : null));
            var flags = new System.Collections.Generic.Dictionary<string, object> { ["VideoStream2K"] = System.Text.Json.JsonDocument.Parse("true").RootElement };
            // The fake client answers only GetAll, with one flag held as a JsonElement true; any
            // other call gets null.
            manager = new LaunchDarklyFeatureFlagManager(Fake<IBffFeatureFlagClient>.Of((name, _) => name == "GetAll" ? Task.FromResult(flags) : null), Fake<IBuildConfig>.Of());

            // The fake aggregator runs the handler inside the publish call itself, so read is true
            // only if the flags are already stored when InitAsync publishes.
            await manager.InitAsync(Fake<IUserProfile>.Of());

            Assert.True(read);
        }

        [Fact]
        public void The_phones_companion_app_connects_and_starts_a_ride()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            var lines = player.Run(Bound, send =>
            {
                foreach (var command in BackgroundJobTests.ToDashboard.Append("show")) send(command);
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER > show"), TimeSpan.FromSeconds(90)));
                Send("5011", "ConnectionState", "[{\"status\":1,\"deviceInfo\":{\"deviceName\":\"Anna's phone\",\"version\":\"3.2.0\"}}]");
                Assert.True(servers.WaitForLine(l => l.Contains("comp-hub <- StateUpdate {\"state\":\"noRide\"}"), TimeSpan.FromSeconds(10)));
                // Pausing when no ride runs is refused; a start of route 101 goes to the devices, as a ride needs them.
                Send("5011", "CompAppAction", "[\"Pause\",\"\"]");
                // The second argument is a JSON string inside the JSON array, hence the double
                // escaping; it decodes to {"itemId":"101"}.
                Send("5011", "CompAppAction", "[\"StartTraining\",\"{\\\"itemId\\\":\\\"101\\\"}\"]");
                // A start reaches the device scan screen on top of the dashboard, so this line is
                // the sign that the action was accepted.
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER screens: DashboardContentScreen > AutoscanScreen"), TimeSpan.FromSeconds(30)));
                send("quit");
            });

            var looks = Looks(lines);
            Assert.Contains(looks[0], l => l.EndsWith("[click] CompanionButton"));
            // The Pause sent before any ride ran is logged as refused.
            Assert.Contains(lines, l => l.Contains("can not be processed because app state do not allow") && l.Contains("[Pause]"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > AutoscanScreen"));
        }

        [Fact]
        public void The_hub_reconnects_after_each_of_several_disconnects()
        {
            // One policy instance serves all three disconnects, so whatever it keeps between calls
            // carries over. Each of the 18 calls must still give a delay, covering attempts 0
            // through 5 every time.
            var policy = new Sydenor.Backend.Network.SignalR.SignalRProvider.SignalRDefaultRetryPolicy();
            // Three disconnects in one app run, each reconnected on its sixth attempt.
            for (var disconnect = 0; disconnect < 3; disconnect++)
            {
                for (uint attempt = 0; attempt < 6; attempt++)
                {
                    Assert.NotNull(policy.GetNextRetryDelay(new BestHTTP.SignalRCore.RetryContext { PreviousRetryCount = attempt }));
                }
            }
        }
    }
}
