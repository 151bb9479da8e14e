/*
 * Runs the app's debug build with developer switches written to sydenor_debug.ini in the player's
 * persistent folder, then checks the player log and the server lines. WithIni has to write the
 * file before Run starts the app, so tests that need a switch create their PlayerRun through it.
 * Screen dumps are split on the "PLAYER > show" marker, one chunk per show command, so the test
 * can compare what was visible at each step.
 */
using System;
using System.IO;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Sys
{
    /// <summary>
    /// The developers' tools of a debug build (dotnet builds Debug), switched on by the user's ini.
    /// </summary>
    public class DebugJobTests
    {
        /// <summary>
        /// The persistent folder is created first because File.WriteAllText does not create
        /// directories; the caller disposes the returned player through its using.
        /// </summary>
        private static PlayerRun WithIni(string ini)
        {
            var player = new PlayerRun();
            Directory.CreateDirectory(Path.Combine(player.Data, "persistent"));
            File.WriteAllText(Path.Combine(player.Data, "persistent", "sydenor_debug.ini"), ini);
            return player;
        }

        [Fact]
        public void The_debug_bar_toggles_with_F3_and_fires_deep_links_and_the_simulator()
        {
            using var servers = AppServersProcess.Start();
            using var player = WithIni("ShowDebugBar = true\n");

            // Starts from the dashboard commands of BackgroundJobTests, then presses F3 on either
            // side of the first show.
            var lines = player.Run(TimeSpan.FromSeconds(120), BackgroundJobTests.ToDashboard.Concat(new[]
            {
                "key F3", "show", "key F3",
                "click DeepLinkButton", "type InputField show-route", "click TriggerButton",
                "click DeepLinkButton", "type InputField show-about-app", "click TriggerButton",
                "click Button", "show", "quit",
            }).ToArray());

            // Joining and splitting on the show marker gives the text after each show; Skip(1)
            // drops what came before the first one. The bar starts on from the ini, the first F3
            // hides it before the first show, and the second F3 brings it back before the second.
            var looks = string.Join("\n", lines).Split("PLAYER > show").Skip(1).ToArray();
            Assert.Equal(2, looks.Length);
            Assert.DoesNotContain("PLAYER show DebugBar", looks[0]);
            Assert.Contains("PLAYER show DebugBar", looks[1]);
            // A link without its route is refused; the about link opens its screen; the simulator rides at 300 W.
            Assert.Contains(lines, l => l.Contains("ERROR DeepLinkProcessor: Cannot process deeplink: 'show-route'. Missing parameter: 'route-id'"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > AboutScreenDesktop"));
            // The simulator button was clicked just before the second show, so its label in that
            // chunk shows the toggled state.
            Assert.Contains("[click] Button \"Simulator ON\"", looks[1]);
        }

        [Fact]
        public void The_developer_settings_show_the_admin_debug_view()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // No ini here: the developer settings tab is reached through the menu alone.
            var lines = player.Run(TimeSpan.FromSeconds(120), BackgroundJobTests.ToDashboard.Concat(new[]
            {
                "click MenuButton", "click SettingsButton", "click Dev", "show", "click DebugInfoToggle", "show", "quit",
            }).ToArray());

            var looks = string.Join("\n", lines).Split("PLAYER > show").Skip(1).ToArray();
            Assert.Equal(2, looks.Length);
            // Before the toggle is clicked, the first chunk has the toggle but not the admin view.
            Assert.Contains("PLAYER show   [click] DebugInfoToggle", looks[0]);
            Assert.DoesNotContain("PLAYER show AdminDebugView", looks[0]);
            // The pattern requires the FPS line to follow the admin view line, and \d+ accepts any
            // frame count.
            Assert.Matches("PLAYER show AdminDebugView\n.*PLAYER show   \"FPS:\\d+\"", looks[1]);
        }

        [Fact]
        public void The_device_debug_screen_sets_the_trainers_target_power()
        {
            using var servers = AppServersProcess.Start();
            // The device adapters' debug switch shows the selected trainer's debug button.
            using var player = WithIni("DebugDeviceAdapter = true\n");

            var lines = player.Run(TimeSpan.FromSeconds(120), PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[]
            {
                "wait 2", "click ConnectManuallyButton", "click controllableSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]",
                "wait 2", "click DebugButton", "click powerPlusButton", "click powerPlusButton", "wait 4", "show", "quit",
            }).ToArray());

            Assert.Contains(lines, l => l.EndsWith("> ScanDevicesScreenDesktop > DebugScreen"));
            // The target went from 100 W to 120 W and the stand-in trainer's power followed it.
            var look = lines.SkipWhile(l => !l.EndsWith("PLAYER > show")).ToList();
            Assert.Contains(look, l => l.Contains("\"Stand-in Trainer Status: Connected"));
            // Two dump lines must read 120 W, the target and the trainer's reported power; two
            // plus clicks from 100 W to 120 W means each step adds 10 W.
            Assert.Equal(2, look.Count(l => l.EndsWith("PLAYER show   \"120 W\"")));
        }

        [Fact]
        public void Ini_switches_change_the_version_the_app_runs_as_and_how_often_it_checks_the_server()
        {
            using var servers = AppServersProcess.Start();
            // Version 0.9.0 is below the server's minimum, and both check intervals drop to 2 s.
            using var player = WithIni("FakeCurrentVersion = 0.9.0\nNetworkReachabilityCheckingInterval = 2\nApiCheckingInterval = 2\n");

            // One predicate, used both for waiting and for reading the check times.
            bool Check(string l) => l.Contains("reach HEAD / 200");
            // This Run overload hands the test a send callback, so commands go out only after the
            // waits inside it succeed.
            var lines = player.Run(TimeSpan.FromSeconds(60), send =>
            {
                // At least three reachability requests must arrive before the dump is taken, which
                // also guarantees that checks[2] below exists.
                Assert.True(PlayerRun.Until(() => servers.Lines.Count(Check) >= 3, TimeSpan.FromSeconds(20)));
                Assert.True(player.WaitForLine(l => l.Contains("INFO NtpServerDateTimeProvider: Server time synchronization finished offset:"), TimeSpan.FromSeconds(20)));
                foreach (var command in new[] { "show", "quit" }) send(command);
            });

            // The stand-in asks for 1.0.0 at least: the app, running as 0.9.0, asks for the update.
            Assert.Contains(lines, l => l.Contains("INFO UpdateHelper: App version changed from \"0\" to \"0.9.0\""));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"Please update the app to continue.\""));
            // The server is checked every 2 s instead of 5 and 30 (the periodic refresh): three checks within 8 s, and the server
            // time comes over NTP.
            var checks = servers.Lines.Where(Check).Select(l => TimeSpan.Parse(l.Substring(0, 12))).ToList();
            Assert.True(checks[2] - checks[0] < TimeSpan.FromSeconds(8), string.Join(Environment.NewLine, servers.Lines));
        }
    }
}
