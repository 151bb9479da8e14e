/*
 * Turns a friend status message from the SignalR hub into a UI-facing object. The friend's
 * Firebase UID becomes CallerFirebaseUID, and the status and entity ID are carried over. Only
 * EntityId stays settable after construction.
 */
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FriendStatusUpdated;
using Sydenor.Backend.UserStatus.Model;

namespace Sydenor.Backend.Friend.Model
{
    public class FriendStatusUpdateUIMessage
    {
        public string CallerFirebaseUID { get; }
        public UserStatusType Status { get; }
        public string EntityId { get; set; }

        public FriendStatusUpdateUIMessage(FriendStatusUpdatedMessage friendStatusUpdatedMessage)
        {
            CallerFirebaseUID = friendStatusUpdatedMessage.FriendFirebaseUid;
            Status = friendStatusUpdatedMessage.Status;
            EntityId = friendStatusUpdatedMessage.EntityId;
        }
    }
}
