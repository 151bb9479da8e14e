/*
 * Drives whole app runs through PlayerRun against servers started by AppServersProcess, then
 * checks the player's log lines, the server's request lines and, through Shows from LoginJobTests,
 * the text of each screen dump. Each test owns its servers and player through using, so data files
 * edited under servers.DataFolder affect only that test. Several tests call player.Run more than
 * once on the same PlayerRun, so a later run starts from what the earlier one kept, such as the
 * remembered user. Environment variables set for a run are cleared in finally blocks because they
 * belong to the whole test process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Tests.Support;
using Xunit;
using static Sydenor.Tests.Jobs.Start.LoginJobTests;

namespace Sydenor.Tests.Jobs.Start
{
    /// <summary>
    /// Start-up jobs against the server stand-in: the last user's start, the update check and what's new, the mandatory
    /// data's retry, logout, and a new rider's start-up screens up to the tutorial ride.
    /// </summary>
    public class StartupJobTests
    {
        /// <summary>
        /// Shared time limit for each player.Run call in this class; the scripted waits in any one
        /// command list add up to far less, for example 4 + 2 + 12 + 4 = 22 s in the new rider's
        /// test.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(150);
        /// <summary>
        /// Login commands built once and put in front of the scripts of the tests that start from a
        /// fresh login.
        /// </summary>
        private static readonly string[] LogInAnna = PlayerRun.LogIn("anna@example.com", "anna-rides-1");

        [Fact]
        public void A_second_start_logs_the_remembered_user_in_without_the_login_screen()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // On an Apple TV, whose update check finds its platform's versions.
            Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", "tvOS");
            List<string> lines;
            try
            {
                // The first run only logs in and quits, so the player's data keeps the user; the
                // second run sends no login commands, so reaching the dashboard proves the app
                // restored the session by itself.
                player.Run(Bound, LogInAnna.Concat(new[] { "wait 2", "quit" }).ToArray());
                lines = player.Run(Bound, "wait 2", "quit");
            }
            finally
            {
                // Cleared even when a run throws, so later tests in the same process do not run
                // with the platform set.
                Environment.SetEnvironmentVariable("SYDENOR_PLATFORM", null);
            }

            Assert.Contains(lines, l => l.Contains("UIControllerPreloader: Login of the last logged user: \"logged in\""));
            Assert.Contains(lines, l => l.Contains("PLAYER screens: DashboardContentScreen"));
            Assert.DoesNotContain(lines, l => l.Contains("PLAYER screens: Login"));
            // The up-to-date message, together with the absence of the not-found message below,
            // ties the check's result to the platform set above.
            Assert.Contains(lines, l => l.Contains("AppVersionManager: App is up to date version: \"1.0.0\""));
            Assert.DoesNotContain(lines, l => l.Contains("has not been found in app-versions.json"));
        }

        [Fact]
        public void A_newer_required_version_shows_the_update_and_the_updated_app_shows_what_is_new()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // The first run stores a logged-in user at version 1.0.0 before the server's versions
            // are raised.
            player.Run(Bound, LogInAnna.Concat(new[] { "wait 2", "quit" }).ToArray());
            var versions = Path.Combine(servers.DataFolder, "bff", "app-versions.json");
            // A plain text swap: every quoted "1.0.0" in the versions file becomes "1.1.0", so the
            // installed 1.0.0 is now below what the server lists.
            File.WriteAllText(versions, File.ReadAllText(versions).Replace("\"1.0.0\"", "\"1.1.0\""));

            // The update check logs the remembered user out to the login screen. Later closes its dialog, a login asks again,
            // Update downloads the installer.
            var update = player.Run(Bound, "wait 1", "click CancelButton", "click UserListViewItem", "show", "click UpdateButton", "wait 3", "show", "quit");
            // Set only after the update run, so that run still reports 1.0.0 and the next run
            // reports 1.1.0, which the version-change assertion below expects.
            Environment.SetEnvironmentVariable("SYDENOR_APP_VERSION", "1.1.0");
            try
            {
                // Logged out by the update, she picks her account in the updated app; a newer optional version is offered by a
                // toast, whose Update opens the update screen.
                File.WriteAllText(versions, File.ReadAllText(versions).Replace("\"latest_version\": \"1.1.0\"", "\"latest_version\": \"1.2.0\""));
                var updated = player.Run(Bound, "click UserListViewItem", "wait 4", "click CloseButton", "click closeTutorialButton", "wait 2", "show",
                    "click UPDATE", "wait 2", "quit");

                // FindIndex gives -1 when the logout line is missing, so the check below fails and
                // prints the whole log; index 0 is rejected as well, since start-up lines must
                // come before the logout.
                var logout = update.FindIndex(l => l.Contains("LoginManager: Logout of \"rider-anna\""));
                Assert.True(logout > 0, string.Join(Environment.NewLine, update));
                Assert.Contains(update.Skip(logout), l => l.EndsWith("PLAYER screens: LoginScreenDesktop"));
                // Expected to give one text per show command in the script: the first at the
                // update dialog, the second on the update screen after Update was clicked.
                var shows = Shows(update);
                Assert.True(shows.Count == 2, string.Join(Environment.NewLine, update));
                Assert.Contains("\"Please update the app to continue.\"", shows[0]);
                Assert.StartsWith("UpdateScreen", shows[1]);
                // The download button shows its text, and the screen opens with no one logged in without an exception.
                Assert.Contains("[click] downloadButton\n    \"INSTALL\"", shows[1]);
                Assert.DoesNotContain(update, l => l.Contains("NullReferenceException"));
                Assert.Contains("\"• First local release.\"", shows[1]);
                // Read from the server's own lines, so the Update click is shown to have reached
                // the server and not only the screen.
                Assert.Contains(servers.Lines, l => l.Contains("sydenor-com GET /download/windows 200"));
                Assert.Contains(updated, l => l.Contains("UpdateHelper: App version changed for user from \"1.0.0\" to \"1.1.0\""));
                // Single fails unless the second run produced exactly one dump, the one taken on
                // the what's-new screen.
                var news = Shows(updated).Single();
                Assert.StartsWith("AppUpdatedScreenDesktop", news);
                Assert.Contains("Pick a virtual partner on a route's detail and ride beside them.", news);
                Assert.Contains("\"A new version of the app is available. (1.2.0)\"\n  [click] (Button) \"UPDATE\"", news);
                // SkipWhile starts the search at the UPDATE click, so the update screen must open
                // on top of the what's-new screen after that click.
                Assert.Contains(updated.SkipWhile(l => !l.EndsWith("> click UPDATE")), l => l.EndsWith("> AppUpdatedScreenDesktop > UpdateScreen"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYDENOR_APP_VERSION", null);
            }
        }

        [Fact]
        public void Mandatory_data_that_fail_once_are_loaded_by_the_waiting_screens_retry()
        {
            using var servers = AppServersProcess.Start();
            var store = Path.Combine(servers.DataFolder, "accounts", "rider-anna", "user", "data-store.json");
            var good = File.ReadAllText(store);
            // Truncated JSON replaces the stored data so the first data-store load cannot succeed.
            File.WriteAllText(store, "{ \"userSettings\": ");
            using var player = new PlayerRun();

            // The run goes to a worker task so the test can watch the server and put the file back
            // while the app is still waiting.
            var run = Task.Run(() => player.Run(Bound, LogInAnna.Concat(new[] { "wait 3", "show", "wait 3", "click RetryButton", "wait 3", "quit" }).ToArray()));
            // Waits for the first data-store request, the one that reads the broken file.
            Assert.True(servers.WaitForLine(l => l.Contains("bff GET /arapp-bff/user/data-store"), TimeSpan.FromSeconds(60)));
            // The pause lets that request finish before the good file returns; restoring it too
            // soon could let the first load succeed, and then no retry screen would show.
            Thread.Sleep(TimeSpan.FromSeconds(2));
            // The content read before the break goes back, so the Retry click can load it.
            File.WriteAllText(store, good);
            // Result blocks until the player run has ended.
            var lines = run.Result;

            var retry = Shows(lines).Single();
            Assert.StartsWith("MandatoryDataWaitingScreenWithNavigation", retry);
            Assert.Contains("[click] RetryButton", retry);
            // The log is split at the Retry click: the success line must be absent before that
            // index and present after it.
            var retried = lines.FindIndex(l => l.Contains("> click RetryButton"));
            Assert.DoesNotContain(lines.Take(retried), l => l.Contains("User mandatory data loaded (all success: true)"));
            Assert.Contains(lines.Skip(retried), l => l.Contains("User mandatory data loaded (all success: true)"));
            Assert.Contains(lines.Skip(retried), l => l.EndsWith("PLAYER screens: DashboardContentScreen"));
        }

        [Fact]
        public void Logout_from_the_user_menu_goes_back_to_the_login_screen_with_the_user_remembered()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // The trainer check and the dashboard tutorial come first on her dashboard; she logs out while the tutorial goes
            // on in the menu, and Ben logs in next.
            var lines = player.Run(Bound, LogInAnna.Concat(new[]
            {
                "wait 4", "click CloseButton", "wait 2", "click MenuButton", "click LogoutButton", "show",
                "type EmailInput ben@example.com", "click LoginButton", "type PasswordInput ben-rides-2", "click LoginButton", "wait 4", "quit"
            }).ToArray());

            // Same check as in the update test: -1 or 0 fails with the whole log printed.
            var logout = lines.FindIndex(l => l.Contains("LoginManager: Logout of \"rider-anna\""));
            Assert.True(logout > 0, string.Join(Environment.NewLine, lines));
            Assert.Contains(lines.Skip(logout), l => l.EndsWith("PLAYER screens: LoginScreenDesktop"));
            // The single dump, taken right after logout, must list the remembered account as a
            // clickable item.
            var login = Shows(lines).Single();
            Assert.Contains("[click] UserListViewItem", login);
            Assert.Contains("\"Anna\"", login);
            // Ben's start-up screens come: Anna's unfinished tutorial holds the app no longer.
            var ben = lines.FindIndex(l => l.Contains("LoginManager: User \"rider-ben\" logged in"));
            Assert.True(ben > logout, string.Join(Environment.NewLine, lines));
            Assert.Contains(lines.Skip(ben), l => l.EndsWith("PLAYER screens: DashboardContentScreen > AutoscanCheckScreenDesktop"));
        }

        [Fact]
        public void A_new_rider_accepts_the_terms_meets_the_welcome_screen_and_starts_the_tutorial_ride()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // A rider who has not yet accepted the terms, so the terms screen opens first after
            // login.
            var lines = player.Run(Bound, PlayerRun.LogIn("cleo@example.com", "cleo-rides-3").Concat(new[]
            {
                "wait 4", "click acceptButton", "click CloseButton", "wait 2", "show", "click StartRide", "wait 12", "click saveAndCloseButton", "wait 4",
                "click ScreenBackground", "click ScreenBackground", "show", "quit"
            }).ToArray());

            // The start-up screens come one after another: terms, trainer check, welcome.
            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > TermsOfUseScreen"));
            // The consent must be confirmed on the server with a 204 reply, not only closed on
            // screen.
            Assert.Contains(servers.Lines, l => l.Contains("bff PUT /arapp-bff/terms-of-service/consents/confirm 204"));
            var shows = Shows(lines);
            // Two dumps: the welcome screen, then the tutorial after the two background clicks.
            Assert.True(shows.Count == 2, string.Join(Environment.NewLine, lines));
            var welcome = shows[0];
            Assert.StartsWith("WelcomeToSydenorScreen", welcome);
            Assert.Contains("\"Cleo\"", welcome);
            Assert.Contains("[click] StartRide", welcome);
            Assert.Contains(lines, l => l.Contains("AutoscanController: Autoscan started from Tutorial"));
            Assert.Contains(lines, l => l.Contains("RouteTrainingScreen > TutorialScreen"));
            // Clicks beside the tutorial's hints give one hint toast.
            Assert.StartsWith("TutorialScreen", shows[1]);
            // Regex.Matches counts each occurrence, so two toasts in one dump, one per background
            // click, would fail Assert.Single.
            Assert.Single(Regex.Matches(shows[1], "\"Follow the tutorial's hints to go on.\""));
            Assert.Contains(servers.Lines, l => l.Contains("ANALYTICS snowplow tutorial_ride_started user=rider-cleo"));
        }
    }
}
