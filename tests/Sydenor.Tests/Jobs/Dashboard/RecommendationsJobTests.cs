using Xunit;

namespace Sydenor.Tests.Jobs.Dashboard
{
    public class RecommendationsJobTests
    {
        [Fact]
        public void Featured_routes_lead_to_a_detail_whose_view_is_reported_and_its_ride_stops_at_the_device_licence()
        {
            var run = new DashboardRun("show", "click Item-1", "show", "click Start", "wait 12", "click saveAndCloseButton", "wait 2");

            // The home page's featured swimlane, then the recommended route's detail.
            var home = run.Texts(0);
            Assert.True(home.IndexOf("FEATURED ROUTES") < home.IndexOf("FOREST CLIMB"), run.All);
            Assert.Contains("FOREST CLIMB", run.Texts(1));
            // Every view of a route detail goes to the recommender.
            Assert.Contains(run.Server, l => l.Contains("bff POST /arapp-bff/recommendations/interactions/detail-view 204"));
            // A ride (and the ride-next screen at its end) stays behind the device licence, which the stand-in refuses.
            Assert.Contains(run.Server, l => l.Contains("bff GET /arapp-bff/subscription/devices/"));
            Assert.Contains(run.Lines, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
            Assert.DoesNotContain(run.Lines, l => l.Contains("PLAYER screens:") && l.Contains("RideNextScreen"));
        }
    }
}
