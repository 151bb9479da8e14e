/*
 * Represents a server event reporting that a user completed an activity, copying the user id and
 * the entity update's item id, as the activity id, from EntityUpdateMessageData.
 */
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate
{
    public class ActivityCompletedMessage : IServerEventMessage
    {
        public string FirebaseUid { get; }
        public string ActivityId { get; }
        
        public ActivityCompletedMessage(EntityUpdateMessageData data)
        {
            FirebaseUid = data.FirebaseUid;
            ActivityId = data.ItemId;
        }
    }
}
