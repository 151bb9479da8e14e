using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Dashboard
{
    public class DashboardTabsJobTests
    {
        [Fact]
        public void Each_tab_loads_its_page_and_shows_its_swimlanes_of_tiles()
        {
            var run = new DashboardRun("show", "click RoutesButton", "show",
                // A route a rider made (not official): its detail opens under a warning, closed with "don't show again".
                "click CANAL PATH", "wait 2", "show", "click Toggle", "click ContinueButton", "wait 1", "click BackButton", "wait 1",
                "click NewsButton", "show",
                // A new garage item's tile previews it on the rider; its back button closes the preview.
                "click AERO HELMET", "wait 3", "show", "click menuback_0", "wait 1",
                "click WorkoutsButton", "click EventsButton", "click ChallengeButton", "click SearchButton");

            var home = run.Texts(0);
            Assert.True(home.IndexOf("FEATURED ROUTES") < home.IndexOf("LAKESIDE LOOP"), run.All);
            Assert.Contains("HARBOUR SPRINT", home);
            // The week's grid (its tiles in no lane's slots): the weekly goals, an achievement, a reward; the square shortcuts (a
            // custom tile, the weekly goals again) and the large discoveries (a promo, the quest log's tile).
            var week = run.Shows[0].SkipWhile(l => !l.EndsWith("\"YOUR WEEK\"")).TakeWhile(l => !l.EndsWith("\"SHORTCUTS\"")).ToList();
            Assert.True(week.Count > 1 && !week.Any(l => l.Contains("[click] Item-")), run.All);
            string[] tiles = { "YOUR WEEK", "Reward to collect", "1000 KM", "SUN JERSEY", "SHORTCUTS", "ACHIEVEMENTS", "80 of 170 points",
                "Reward to collect", "DISCOVER", "POWER CONTROL", "+70" };
            Assert.Equal(tiles, home.Where(tiles.Contains));
            var routes = run.Texts(1);
            Assert.True(routes.IndexOf("POPULAR ROUTES") < routes.IndexOf("FOREST CLIMB"), run.All);
            // The popular lane's third tile shows all of it (see all); the short rides have two.
            Assert.Contains(run.Shows[1], l => l.EndsWith("[click] Item-2"));
            Assert.True(routes.IndexOf("SHORT RIDES") < routes.LastIndexOf("HARBOUR SPRINT"), run.All);
            Assert.True(routes.IndexOf("COMMUNITY ROUTES") < routes.IndexOf("CANAL PATH"), run.All);
            var warning = run.Texts(2);
            Assert.True(warning.IndexOf("CANAL PATH") < warning.IndexOf("This route was made by a rider, not by Sydenor."), run.All);
            var news = run.Texts(3);
            Assert.True(news.IndexOf("NEW ROUTES") < news.IndexOf("HARBOUR SPRINT"), run.All);
            Assert.True(news.IndexOf("NEW ITEMS") < news.IndexOf("AERO HELMET"), run.All);
            Assert.Contains(run.Lines, l => l.EndsWith("PLAYER screens: DashboardContentScreen > AvatarPreviewScreen"));
            var preview = run.Texts(4);
            Assert.True(preview.IndexOf("Aero helmet") < preview.IndexOf("A smooth time-trial helmet.") && preview.Contains("Aero helmet"), run.All);
            Assert.Contains(run.Lines.SkipWhile(l => !l.EndsWith("PLAYER > click menuback_0")), l => l.EndsWith("PLAYER screens: DashboardContentScreen"));
            foreach (var tab in new[] { "HomeTab", "RouteTab", "WorkoutTab", "EventTab", "ChallengesTab" })
                Assert.Contains(run.Server, l => l.Contains($"bff GET /arapp-bff/content?path=DashboardScreen&active-tab={tab} 200"));
            Assert.Contains(run.Server, l => l.Contains("bff GET /arapp-bff/content/new/routes?limit=10 200"));
            Assert.Contains(run.Lines, l => l.Contains("PLAYER screens: DashboardContentScreen > RouteSearchScreen"));
        }
    }
}
