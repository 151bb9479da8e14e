using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Issue19
{
    public class RouteSearchJobTests
    {
        [Fact]
        public void Route_search_finds_by_name_and_distance_and_a_filter_that_matches_nothing_shows_no_routes()
        {
            var run = new DashboardRun("click SearchButton", "show",
                "type SearchField fo", "show", "type SearchField forest", "show", "type SearchField",
                "click FiltersButton", "type DistanceMax 10", "click Apply", "show",
                "click FiltersButton", "type DistanceMax", "type DistanceMin 50", "click Apply", "show");

            // All routes, after the downloaded collection's tile.
            var all = run.Texts(0);
            Assert.True(all.IndexOf("COLLECTIONNAMEDOWNLOADED") < all.IndexOf("LAKESIDE LOOP"), run.All);
            Assert.Contains("FOREST CLIMB", all);
            Assert.Contains("HARBOUR SPRINT", all);
            // Two characters ask for a third, and no search goes out for them.
            Assert.Contains("Type at least 3 characters", run.Texts(1));
            Assert.DoesNotContain(run.Server, l => l.Contains("searchTerm=fo&"));
            var named = run.Texts(2);
            Assert.Contains("FOREST CLIMB", named);
            Assert.DoesNotContain("LAKESIDE LOOP", named);
            var shortOnes = run.Texts(3);
            Assert.Contains("SearchFilterDistance < 10 km", shortOnes);
            Assert.Equal(new[] { "FOREST CLIMB", "HARBOUR SPRINT" }, shortOnes.Where(t => t.EndsWith("CLIMB") || t.EndsWith("SPRINT") || t.EndsWith("LOOP")));
            Assert.Contains(run.Server, l => l.Contains("routes/search?searchTerm=&maxDistance=10000&"));
            var none = run.Texts(4);
            Assert.Contains("SearchFilterDistance > 50 km", none);
            Assert.Contains("No routes found", none);
            Assert.DoesNotContain("LAKESIDE LOOP", none);
        }
    }
}
