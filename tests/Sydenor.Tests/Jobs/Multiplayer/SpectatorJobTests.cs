/*
 * One player watches the event's room as a spectator while the other tries to ride it and is
 * refused, and the room server's log shows which peers joined and left.
 */
using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Multiplayer
{
    public class SpectatorJobTests
    {
        [Fact]
        public void Anna_watches_the_group_ride_in_its_room_while_Ben_entering_it_is_refused()
        {
            var run = new RoomRun(
                new[] { "click EventsButton", "wait 3", "click Item-2", "wait 3", "click Watch", "wait 40", "show" },
                new[] { "click EventsButton", "wait 3", "click Item-2", "wait 3", "click Main", "wait 12", "click saveAndCloseButton", "wait 3" });

            // The screen stack shows the spectator screen opened from the event's detail on the
            // dashboard.
            Assert.Contains(run.Anna, l => l.EndsWith("PLAYER screens: DashboardContentScreen > DetailContentScreen > SpectatorTrainingScreen"));
            Assert.Contains(run.Anna, l => l.Contains("Multiplayer room ev-morning: Connected as peer 1"));
            Assert.Contains(run.Ben, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
            // No rider reached the room, so the spectator has no one to follow.
            Assert.True(run.Anna.SkipWhile(l => !l.Contains("PLAYER show SpectatorTrainingScreen")).Any(l => l.EndsWith("\"No rider to follow\"")), run.All);
            // Exactly one join is logged and it is peer 1, so the refused player never connected.
            Assert.Single(run.Room, l => l.StartsWith("join room ev-morning: peer 1 "));
            Assert.Single(run.Room, l => l.StartsWith("join"));
            Assert.Contains("leave room ev-morning: peer 1 (, RemoteConnectionClose)", run.Room);
        }
    }
}
