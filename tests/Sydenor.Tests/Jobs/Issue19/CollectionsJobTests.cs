using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Issue19
{
    public class CollectionsJobTests
    {
        private static readonly string[] Names = { "LAKESIDE LOOP", "FOREST CLIMB", "HARBOUR SPRINT" };

        [Fact]
        public void A_swimlane_is_seen_in_full_and_the_downloaded_routes_are_listed_and_sorted()
        {
            var run = new DashboardRun("click RoutesButton", "click Item-2", "show",
                "click Item-2", "click Download", "click QualityButton", "click BackButton",
                "click Item-0", "click Download", "click QualityButton", "click BackButton", "click BackButton",
                "click MenuButton", "click DownloadsButton", "show", "click SortButton", "show",
                "key Down", "key Down", "key Down", "key Down", "key Return", "click ApplyButton", "show",
                "click SortButton", "click Ascending", "click ApplyButton", "show");

            // See all: the lane's detail holds all three routes, one more than the lane.
            Assert.Contains(run.Server, l => l.Contains("bff GET /arapp-bff/content?path=SwimLaneDetailScreen&swimlane-id=popular-routes&forceLoad=true 200"));
            Assert.Equal(Names, run.Texts(0).Where(Names.Contains));
            // The downloads in the order they were made, then by distance, longest first.
            Assert.Equal(new[] { "HARBOUR SPRINT", "LAKESIDE LOOP" }, run.Texts(1).Where(Names.Contains));
            Assert.Contains("Distance", run.Texts(2));
            Assert.Contains(run.Server, l => l.Contains("collection-slug=local_Downloaded") && l.Contains("sort-settings-sort-key=distance"));
            Assert.Contains("Sort: Distance", run.Texts(3));
            Assert.Equal(new[] { "LAKESIDE LOOP", "HARBOUR SPRINT" }, run.Texts(3).Where(Names.Contains));
            // Then ascending: the shortest first.
            Assert.Contains(run.Server, l => l.Contains("collection-slug=local_Downloaded") && l.Contains("sort-settings-sort-order=asc&sort-settings-sort-key=distance"));
            Assert.Equal(new[] { "HARBOUR SPRINT", "LAKESIDE LOOP" }, run.Texts(4).Where(Names.Contains));
        }
    }
}
