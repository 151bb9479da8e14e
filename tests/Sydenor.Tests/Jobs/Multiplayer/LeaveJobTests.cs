/*
 * Both players open the same event to watch it; the second ends its script after five seconds,
 * while the first waits fifty and then shows its screen.
 */
using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Multiplayer
{
    public class LeaveJobTests
    {
        [Fact]
        public void Ben_quits_the_room_both_watch_and_the_room_server_tells_Anna_who_stays()
        {
            string[] watch = { "click EventsButton", "wait 3", "click Item-2", "wait 3", "click Watch" };
            var run = new RoomRun(watch.Concat(new[] { "wait 50", "show" }).ToArray(), watch.Concat(new[] { "wait 5" }).ToArray());

            Assert.Contains(run.Anna, l => l.Contains("Multiplayer room ev-morning: Connected as peer 1"));
            Assert.Contains(run.Ben, l => l.Contains("Multiplayer room ev-morning: Connected as peer 2"));
            // Ben's quit closes his connection; the room server relays him gone to Anna, who is still in the room.
            var left = run.Room.IndexOf("leave room ev-morning: peer 2 (, RemoteConnectionClose)");
            // The second peer's leave must be logged, and before the first one's, which closes
            // only when the first player's script ends.
            Assert.True(left >= 0 && left < run.Room.IndexOf("leave room ev-morning: peer 1 (, RemoteConnectionClose)"), run.All);
            Assert.True(run.Anna.SkipWhile(l => !l.Contains("PLAYER show SpectatorTrainingScreen")).Any(l => l.EndsWith("\"No rider to follow\"")), run.All);
        }
    }
}
