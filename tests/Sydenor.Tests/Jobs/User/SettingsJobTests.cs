/*
 * Changes several settings in one app run, then starts the app again on the same player data and
 * checks that the settings screens show the saved values and that the settings file holds sounds
 * off. Both runs use the callback form of Run with the After helper, which waits for a given
 * screen stack before sending commands, so a slow start-up does not let clicks land on the wrong
 * screen. The second run sends no login and relies on the first run's remembered user.
 */
using System;
using System.IO;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.User
{
    public class SettingsJobTests
    {
        [Fact]
        public void Anna_turns_sounds_off_scales_the_menus_up_lowers_the_reality_level_and_the_video_quality_and_finds_them_so_at_the_next_start()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // Each step is sent once the screen it needs is open (a loaded machine opens them late).
            void After(string screens, Action<string> send, params string[] commands)
            {
                // The match is on the end of the screens line, so the whole screen stack must be
                // given; on timeout the assertion reports that stack.
                Assert.True(player.WaitForLine(l => l.EndsWith("PLAYER screens: " + screens), TimeSpan.FromSeconds(90)), screens);
                foreach (var command in commands) send(command);
            }

            // A longer bound than the other tests, since this run works through many settings
            // screens.
            var first = player.Run(TimeSpan.FromSeconds(300), send =>
            {
                foreach (var command in PlayerRun.LogIn("anna@example.com", "anna-rides-1")) send(command);
                After("DashboardContentScreen > AutoscanCheckScreenDesktop", send, "click CloseButton");
                After("DashboardContentScreen > NewUserTutorialDesktopScreen", send, "click closeTutorialButton", "click MenuButton", "click SettingsButton");
                After("DashboardContentScreen > UserMenuScreen > DashboardSettingsScreen", send,
                    "click SoundsToggle", "click MenuScaleButton", "click list/#4",
                    // The reality level is at its top already: one more step up leaves it there.
                    "click Ride", "click RealityLevel/PlusButton", "show", "click RealityLevel/MinusButton",
                    "click Graphics", "click VideoQualityButton", "click list/#1", "wait 1",
                    // The downloads folder, picked in the folder dialog over the settings.
                    "click App", "click DownloadsButton", "wait 1", "show", "pick " + player.Data, "wait 1", "show", "quit");
            });
            // The next start logs her in by itself.
            var lines = player.Run(TimeSpan.FromSeconds(300), send =>
            {
                // The second start is expected to show only the trainer check before the
                // dashboard, so a single close reaches the menu.
                After("DashboardContentScreen > AutoscanCheckScreenDesktop", send, "click CloseButton", "click MenuButton", "click SettingsButton");
                After("DashboardContentScreen > UserMenuScreen > DashboardSettingsScreen", send, "show", "click Ride", "show", "click Graphics", "show", "quit");
            });

            Assert.Contains(first, l => l.EndsWith("PLAYER show FolderSelectionScreen"));
            // Searched only after the pick command, so the folder text comes from the dump taken
            // after the dialog returned.
            Assert.Contains(first.SkipWhile(l => !l.Contains("PLAYER > pick")), l => l.EndsWith("PLAYER show   \"" + player.Data + "\""));
            // Seen in the first run's dump, taken after the plus click that could not go higher.
            Assert.Contains(first, l => l.EndsWith("PLAYER show   \"100%\""));
            // The menu scale and video quality values are the items picked by index in the first
            // run, read back after the restart.
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   [click] MenuScaleButton \"LARGE\""));
            // Below the 100% seen before, after the single minus click.
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"75%\""));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   [click] VideoQualityButton \"540\""));
            // Read straight from the settings file, so sounds off is checked on disk and not only
            // on screen.
            Assert.Contains("\"SoundsEnabled\":false", File.ReadAllText(Path.Combine(player.Data, "persistent", "data", "settings.json")));
        }
    }
}
