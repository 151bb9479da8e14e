/*
 * Runs two players against one event through RoomRun, each with its own script, plus a link to the
 * ev-duel event, then checks both players' logs, the server log and the room server's log.
 */
using System;
using System.Linq;
using Xunit;

namespace Sydenor.Tests.Jobs.Multiplayer
{
    public class EventRideJobTests
    {
        [Fact]
        public void Anna_enters_the_group_ride_and_Ben_the_race_after_its_start_list_both_up_to_the_licence_check()
        {
            var run = new RoomRun(
                new[] { "click EventsButton", "wait 3", "click Item-2", "wait 3", "click Main", "wait 12", "click saveAndCloseButton", "wait 3" },
                new[] { "wait 3", "show", "click StartList", "wait 2", "show", "click CloseButton", "wait 1", "click Main", "wait 12", "click saveAndCloseButton", "wait 3" },
                "com.sydenor://show-event-detail?event-session-id=ev-duel");

            // The race's start list shows Anna and Ben, both registered: its page counts them and shows him joined, so he enters
            // with no registration.
            var detail = run.Ben.SkipWhile(l => !l.EndsWith("PLAYER > show")).TakeWhile(l => !l.Contains("> click StartList")).ToList();
            // The detail is the second player's first show, cut off at the StartList click.
            Assert.True(detail.Any(l => l.EndsWith("\"JOINED\"")) && detail.Any(l => l.EndsWith("\"2/10\"")), run.All);
            var startList = run.Ben.SkipWhile(l => !l.Contains("PLAYER show StartListScreenDesktop")).TakeWhile(l => !l.Contains("> click CloseButton")).ToList();
            Assert.True(startList.Any(l => l.Contains("\"Anna\"")) && startList.Any(l => l.Contains("\"Ben\"")), run.All);
            // Registration is posted only for ev-morning; ev-duel needs none, since its detail
            // already shows the player joined.
            Assert.Contains(run.Server, l => l.EndsWith("bff POST /arapp-bff/events/ev-morning/registration 200"));
            Assert.DoesNotContain(run.Server, l => l.Contains("bff POST /arapp-bff/events/ev-duel/registration"));
            // Both players fetch their event's room endpoint, yet both are refused on entering the
            // training, so no join ever reaches the room server.
            Assert.Contains(run.Server, l => l.EndsWith("bff GET /arapp-bff/multiplayer/events/ev-morning/endpoint 200"));
            Assert.Contains(run.Server, l => l.EndsWith("bff GET /arapp-bff/multiplayer/events/ev-duel/endpoint 200"));
            Assert.Contains(run.Anna, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
            Assert.Contains(run.Ben, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));
            Assert.DoesNotContain(run.Room, l => l.StartsWith("join"));
        }
    }
}
