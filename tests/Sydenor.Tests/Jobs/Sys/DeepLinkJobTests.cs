using System;
using System.IO;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Sys
{
    public class DeepLinkJobTests
    {
        [Fact]
        public void A_link_the_app_is_started_with_waits_through_the_login_and_then_opens_its_screen_as_later_links_do()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // As Windows starts the app for a link: on its command line. Later links come from the debug bar's panel.
            player.Arguments.Add("com.sydenor://show-about-app");
            Directory.CreateDirectory(Path.Combine(player.Data, "persistent"));
            File.WriteAllText(Path.Combine(player.Data, "persistent", "sydenor_debug.ini"), "ShowDebugBar = true\n");
            const string About = "PLAYER screens: DashboardContentScreen > AboutScreenDesktop";

            var lines = player.Run(TimeSpan.FromSeconds(180), send =>
            {
                foreach (var command in PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[] { "wait 2", "click CloseButton", "show", "click closeTutorialButton" }))
                    send(command);
                Assert.True(player.WaitForLine(l => l.EndsWith(About), TimeSpan.FromSeconds(90)));
                // A route's link opens its detail; an action the resolver has no message for is logged.
                foreach (var command in new[] { "key Escape", "click DeepLinkButton", "type InputField show-route?route-id=101", "click TriggerButton", "key Escape",
                             "click DeepLinkButton", "type InputField no-such-action", "click TriggerButton", "wait 1",
                             // The slope-control workout's page: its description in full in a dialog, the slope a step up, another
                             // route picked in the route search.
                             "click DeepLinkButton", "type InputField show-slope-control-workout", "click TriggerButton", "wait 2",
                             "click Description", "wait 1", "show", "key Escape", "click PlusButton", "show",
                             "click ChangeRouteButton", "wait 2", "click FOREST CLIMB", "wait 2", "click BackButton", "wait 1", "show", "key Escape", "wait 1",
                             // A video's link: the player (which cannot play here) shows its error, and closes.
                             "click DeepLinkButton", "type InputField show-video?url=http://127.0.0.1:5008/routes/101/video-1080.mp4",
                             "click TriggerButton", "wait 1", "click playButton", "show", "click closeButton", "wait 1", "quit" })
                    send(command);
            });

            var login = lines.FindIndex(l => l.EndsWith("PLAYER screens: LoginScreenDesktop"));
            var dashboard = lines.FindIndex(l => l.Contains("PLAYER screens: DashboardContentScreen"));
            // It waits while the start-up screens are over the dashboard too (the device check, the tour), until the user is
            // back there.
            var closed = lines.FindIndex(l => l.EndsWith("PLAYER > click closeTutorialButton"));
            var about = lines.FindIndex(l => l.EndsWith(About));
            Assert.True(login >= 0 && dashboard > login && closed > dashboard && about > closed, string.Join(Environment.NewLine, lines));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show NewUserTutorialDesktopScreen"));
            Assert.Contains(lines.Skip(about), l => l.EndsWith("PLAYER screens: DashboardContentScreen > DetailContentScreen"));
            Assert.Contains(lines, l => l.Contains("ERROR DeepLinkProcessor: Cannot process deeplink: 'no-such-action' does not map to any of supported deep link action"));
            var slope = lines.SkipWhile(l => !l.EndsWith("> click Description")).ToList();
            Assert.Contains(slope.Zip(slope.Skip(1)), p => p.First.EndsWith("[click] ScrollView")
                && p.Second.EndsWith("\"Ride at a fixed slope that you set yourself, whatever the route does.\""));
            Assert.Contains(slope.SkipWhile(l => !l.EndsWith("> click PlusButton")).TakeWhile(l => !l.Contains("show-video")), l => l.EndsWith("PLAYER show     \"3.1%\""));
            Assert.Contains(slope.SkipWhile(l => !l.EndsWith("> click FOREST CLIMB")).TakeWhile(l => !l.Contains("show-video")), l => l.EndsWith("PLAYER show     \"Forest Climb\""));
            var video = lines.SkipWhile(l => !l.EndsWith("PLAYER screens: DashboardContentScreen > VideoPlayerScreen")).ToList();
            Assert.Contains(video, l => l.EndsWith("\"Oops\""));
            Assert.Contains(video.SkipWhile(l => !l.EndsWith("> click closeButton")), l => l.EndsWith("PLAYER screens: DashboardContentScreen"));
        }
    }
}
