using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Dashboard
{
    public class RouteSearchJobTests
    {
        [Fact]
        public void Route_search_finds_by_part_of_a_name_by_distance_and_tag_and_a_filter_that_matches_nothing_shows_no_routes()
        {
            var run = new DashboardRun("click SearchButton", "show",
                "type SearchField fo", "show", "type SearchField loop", "show", "type SearchField",
                "click FiltersButton", "type DistanceMax 10", "click Apply", "show", "click Coast", "wait 1", "show",
                "click FiltersButton", "type DistanceMax", "type DistanceMin 50", "click Apply", "show",
                "click FiltersButton", "click Clear", "click IncludeCommunityToggle", "click IncludeNonArToggle", "click Apply", "wait 1", "show");

            // All routes, after the downloaded collection's tile.
            var all = run.Texts(0);
            Assert.True(all.IndexOf("DOWNLOADED") < all.IndexOf("LAKESIDE LOOP"), run.All);
            Assert.Contains("FOREST CLIMB", all);
            Assert.Contains("HARBOUR SPRINT", all);
            // Two characters ask for a third, and no search goes out for them.
            Assert.Contains("Type at least 3 characters", run.Texts(1));
            Assert.DoesNotContain(run.Server, l => l.Contains("searchTerm=fo&"));
            // Any part of a name finds the route (no answer is kept for the query).
            var named = run.Texts(2);
            Assert.Contains("LAKESIDE LOOP", named);
            Assert.DoesNotContain("FOREST CLIMB", named);
            var shortOnes = run.Texts(3);
            Assert.Contains("Distance < 10 km", shortOnes);
            Assert.Equal(new[] { "FOREST CLIMB", "HARBOUR SPRINT" }, shortOnes.Where(t => t.EndsWith("CLIMB") || t.EndsWith("SPRINT") || t.EndsWith("LOOP")));
            Assert.Contains(run.Server, l => l.Contains("routes/search?searchTerm=&maxDistance=10000&"));
            // A landscape tag keeps the short routes by the coast.
            Assert.Equal(new[] { "HARBOUR SPRINT" }, run.Texts(4).Where(t => t.EndsWith("CLIMB") || t.EndsWith("SPRINT") || t.EndsWith("LOOP")));
            Assert.Contains(run.Server, l => l.Contains("&maxDistance=10000&") && l.Contains("&tags=coast&"));
            var none = run.Texts(5);
            Assert.Contains("Distance > 50 km", none);
            Assert.Contains("No routes found", none);
            Assert.DoesNotContain("LAKESIDE LOOP", none);
            // With community and non-AR routes, a rider's route and the tutorial route (which no one has rated) are found too.
            var wider = run.Texts(6);
            Assert.True(wider.Contains("CANAL PATH") && wider.Contains("TUTORIAL RIDE") && wider.Contains("LAKESIDE LOOP"), run.All);
        }
    }
}
