using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.User
{
    public class SubscriptionJobTests
    {
        [Fact]
        public void Ben_unpaid_with_his_free_kilometres_used_up_is_sent_to_the_account_portal_and_to_the_loyalty_programme()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(300), PlayerRun.LogIn("ben@example.com", "ben-rides-2").Concat(new[]
            {
                "wait 4", "click CloseButton", "click closeTutorialButton", "wait 2", "show",
                // The reverse trial screen comes at start-up: its call to action opens the account portal's plans. Then come
                // his rides planned for today and his global challenge stage's reward.
                "click ctaButton", "wait 2", "click CloseButton", "wait 8", "click continueButton", "wait 2",
                "click SubscriptionButton", "wait 2",
                "click Notifications/Background", "wait 2", "click primaryButton#2", "wait 2", "click primaryButton", "wait 2", "click closeButton", "show", "quit"
            }).ToArray());

            Assert.Contains(lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > ReverseTrialScreenBase"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"You've used up your free miles\""));
            var portal = lines.Where(l => l.Contains("PLAYER opens URL http://127.0.0.1:5007/")).ToList();
            Assert.Equal(4, portal.Count);
            Assert.Equal(3, portal.Count(l => l.EndsWith("&redirect=%2Fsubscription%2Fchange-plan")));
            Assert.Contains(portal, l => l.EndsWith("/loyalty"));
            // Nothing unlocks the subscription: the status bar still offers the upgrade.
            Assert.Contains(lines.SkipWhile(l => !l.EndsWith("PLAYER > click closeButton")), l => l.EndsWith("[click] SubscriptionButton \"UPGRADE\""));
        }
    }
}
