using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Issue24
{
    public class DeepLinkJobTests
    {
        [Fact]
        public void A_link_the_app_is_started_with_waits_through_the_login_and_then_opens_its_screen()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // As Windows starts the app for a link: on its command line.
            player.Arguments.Add("com.sydenor://show-about-app");

            var lines = player.Run(TimeSpan.FromSeconds(120),
                PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[] { "wait 2", "click CloseButton", "show", "click closeTutorialButton", "wait 1", "quit" }).ToArray());

            var login = lines.FindIndex(l => l.EndsWith("PLAYER screens: LoginScreenDesktop"));
            var dashboard = lines.FindIndex(l => l.Contains("PLAYER screens: DashboardContentScreen"));
            // It waits while the start-up screens are over the dashboard too (the device check, the tour), until the user is
            // back there.
            var closed = lines.FindIndex(l => l.EndsWith("PLAYER > click closeTutorialButton"));
            var about = lines.FindIndex(l => l.EndsWith("PLAYER screens: DashboardContentScreen > AboutScreenDesktop"));
            Assert.True(login >= 0 && dashboard > login && closed > dashboard && about > closed, string.Join(Environment.NewLine, lines));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show NewUserTutorialDesktopScreen"));
        }
    }
}
