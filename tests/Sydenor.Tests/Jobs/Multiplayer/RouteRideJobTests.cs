using Xunit;

namespace Sydenor.Tests.Jobs.Multiplayer
{
    public class RouteRideJobTests
    {
        [Fact]
        public void Anna_and_Ben_ride_Harbour_Sprint_together_up_to_the_licence_check_before_the_room()
        {
            string[] ride = { "click Item-2", "wait 2", "click Start", "wait 12", "click saveAndCloseButton", "wait 3" };
            var run = new RoomRun(ride, ride);

            // Each app asks the BFF for the route's room address, then the device limit refuses the unpaid rider.
            Assert.Equal(2, run.Server.FindAll(l => l.EndsWith("bff GET /arapp-bff/multiplayer/routes/103/endpoint 200")).Count);
            Assert.Contains(run.Anna, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
            Assert.Contains(run.Ben, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
            // The refusal comes before the ride screen joins the room: the room server sees no one.
            Assert.DoesNotContain(run.Room, l => l.StartsWith("join"));
        }
    }
}
