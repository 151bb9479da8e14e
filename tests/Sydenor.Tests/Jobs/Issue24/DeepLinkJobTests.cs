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
                PlayerRun.LogIn("anna@example.com", "anna-rides-1").Concat(new[] { "wait 2", "quit" }).ToArray());

            var login = lines.FindIndex(l => l.EndsWith("PLAYER screens: LoginScreenDesktop"));
            var dashboard = lines.FindIndex(l => l.Contains("PLAYER screens: DashboardContentScreen"));
            var about = lines.FindIndex(l => l.Contains("PLAYER screens: DashboardContentScreen") && l.EndsWith("> AboutScreenDesktop"));
            Assert.True(login >= 0 && dashboard > login && about >= dashboard, string.Join(Environment.NewLine, lines));
        }
    }
}
