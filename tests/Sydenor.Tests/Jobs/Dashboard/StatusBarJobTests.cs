using Xunit;

namespace Sydenor.Tests.Jobs.Dashboard
{
    public class StatusBarJobTests
    {
        [Fact]
        public void The_status_bar_shows_the_riders_equipment_level_coins_and_counts_and_the_user_menu_opens_about()
        {
            var run = new DashboardRun("show", "click MenuButton", "show", "click AboutButton", "show",
                "key Escape", "key Escape", "click Background");

            // Equipment (frame), level, coins, notifications and friends online, in the bar's order.
            var bar = run.Texts(0);
            var order = new[] { bar.IndexOf("Road frame"), bar.IndexOf("2"), bar.IndexOf("300"), bar.IndexOf("1") };
            Assert.True(order[0] >= 0 && order[0] < order[1] && order[1] < order[2] && order[2] < order[3], run.All);
            // The level's text with its value (the stand-in's English texts), not its key.
            Assert.Equal(order[1] + 1, bar.IndexOf("50 XP to the next level"));
            Assert.Contains(run.Server, l => l.Contains("bff GET /arapp-bff/wallet/balance 200"));
            var menu = run.Texts(1);
            Assert.Contains("About", menu);
            Assert.Contains("Downloads", menu);
            Assert.Contains(run.Lines, l => l.Contains("PLAYER screens: DashboardContentScreen > UserMenuScreen > AboutScreenDesktop"));
            var about = run.Texts(2);
            Assert.Contains("1.0.0", about);
            Assert.Contains("The app is up to date.", about);
            // The equipment item leads to the garage.
            Assert.Contains(run.Lines, l => l.Contains("PLAYER screens: DashboardContentScreen > GarageScreen"));
        }
    }
}
