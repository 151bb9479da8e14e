/*
 * Checks that ServerEventMessageFactory chooses the message class from the Name of an entity
 * update, with the completed and created activity names giving their own message types and ItemId
 * becoming ActivityId.
 */
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;
using Xunit;

namespace Sydenor.Tests.Backend.Network
{
    public class ServerEventMessageFactoryTests
    {
        [Fact]
        public void A_completed_activity_event_reaches_the_completed_activity_handlers()
        {
            var message = ServerEventMessageFactory.CreateMessage(new EntityUpdateMessageData { Name = "activity-completed", FirebaseUid = "u1", ItemId = "a1" });

            var completed = Assert.IsType<ActivityCompletedMessage>(message);
            Assert.Equal("a1", completed.ActivityId);
            // The created message is built even without a FirebaseUid.
            Assert.IsType<ActivityCreatedMessage>(ServerEventMessageFactory.CreateMessage(new EntityUpdateMessageData { Name = "activity-created", ItemId = "a1" }));
        }
    }
}
