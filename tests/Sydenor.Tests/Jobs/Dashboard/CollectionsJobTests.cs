using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Dashboard
{
    public class CollectionsJobTests
    {
        private static readonly string[] Names = { "LAKESIDE LOOP", "FOREST CLIMB", "HARBOUR SPRINT" };

        [Fact]
        public void A_swimlane_is_seen_in_full_the_collections_open_from_their_tiles_and_link_and_are_sorted()
        {
            // The route collection's link, given at the start, opens it once the dashboard is idle.
            var run = new DashboardRun(new[] { "com.sydenor://show-route-collection?collection-slug=weekend-classics" },
                "show", "click SortButton", "click Distance", "click ApplyButton", "show",
                "click SortButton", "click Ascending", "click ApplyButton", "show", "click BackButton",
                "click RoutesButton", "click Item-2", "show",
                "click Item-2", "click Download", "click QualityButton", "click BackButton",
                "click Item-0", "click Download", "click QualityButton", "click BackButton", "click BackButton",
                "click MenuButton", "click DownloadsButton", "show", "click SortButton", "show",
                "key Down", "key Down", "key Down", "key Down", "key Return", "click ApplyButton", "show",
                "click SortButton", "click Ascending", "click ApplyButton", "show", "click BackButton",
                // The collection tiles: the Routes tab's and the Workouts tab's, each in a lane of its own.
                "click RoutesButton", "click WEEKEND CLASSICS", "show", "click BackButton", "click WorkoutsButton", "click FTP TESTS", "show");

            // The route collection in its own order, then by distance, longest first, then shortest first.
            Assert.Equal(new[] { "WEEKEND CLASSICS", "FOREST CLIMB", "HARBOUR SPRINT", "LAKESIDE LOOP" }, run.Texts(0).Where(t => t == "WEEKEND CLASSICS" || Names.Contains(t)));
            Assert.Contains("Sort: Distance", run.Texts(1));
            Assert.Equal(new[] { "LAKESIDE LOOP", "FOREST CLIMB", "HARBOUR SPRINT" }, run.Texts(1).Where(Names.Contains));
            Assert.Equal(new[] { "HARBOUR SPRINT", "FOREST CLIMB", "LAKESIDE LOOP" }, run.Texts(2).Where(Names.Contains));
            // See all: the lane's detail holds all three routes, one more than the lane.
            Assert.Contains(run.Server, l => l.Contains("bff GET /arapp-bff/content?path=SwimLaneDetailScreen&swimlane-id=popular-routes&forceLoad=true 200"));
            Assert.Equal(Names, run.Texts(3).Where(Names.Contains));
            // The downloads in the order they were made, then by distance, longest first.
            Assert.Equal(new[] { "HARBOUR SPRINT", "LAKESIDE LOOP" }, run.Texts(4).Where(Names.Contains));
            Assert.Contains("Distance", run.Texts(5));
            Assert.Contains(run.Server, l => l.Contains("collection-slug=local_Downloaded") && l.Contains("sort-settings-sort-key=distance"));
            Assert.Contains("Sort: Distance", run.Texts(6));
            Assert.Equal(new[] { "LAKESIDE LOOP", "HARBOUR SPRINT" }, run.Texts(6).Where(Names.Contains));
            // Then ascending: the shortest first.
            Assert.Contains(run.Server, l => l.Contains("collection-slug=local_Downloaded") && l.Contains("sort-settings-sort-order=asc&sort-settings-sort-key=distance"));
            Assert.Equal(new[] { "HARBOUR SPRINT", "LAKESIDE LOOP" }, run.Texts(7).Where(Names.Contains));
            // Each collection tile opens its collection's page with its items.
            Assert.EndsWith("PLAYER screens: DashboardContentScreen > CollectionScreen", run.Lines.SkipWhile(l => !l.EndsWith("> click WEEKEND CLASSICS")).First(l => l.Contains("PLAYER screens:")));
            Assert.Equal(new[] { "WEEKEND CLASSICS", "FOREST CLIMB", "HARBOUR SPRINT", "LAKESIDE LOOP" }, run.Texts(8).Where(t => t == "WEEKEND CLASSICS" || Names.Contains(t)));
            Assert.Equal(new[] { "FTP TESTS", "FTP TEST 20" }, run.Texts(9).Where(t => t is "FTP TESTS" or "FTP TEST 20"));
        }
    }
}
