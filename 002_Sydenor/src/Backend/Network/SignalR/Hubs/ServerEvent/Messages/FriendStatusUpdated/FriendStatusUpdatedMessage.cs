/*
 * Turns the raw friend-status payload into an app message. It copies the uid and entity id and
 * converts the status string to UserStatusType, passing Online to EnumUtils as the fallback value.
 */
using Sydenor.Backend.UserStatus.Model;
using PeldaRia.Utils;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FriendStatusUpdated
{
    public class FriendStatusUpdatedMessage
    {
        public string FriendFirebaseUid { get; set; }
        
        public UserStatusType Status { get; set; }
        
        public string EntityId { get; set; }

        public FriendStatusUpdatedMessage(FriendStatusUpdatedMessageData data)
        {
            FriendFirebaseUid = data.FriendFirebaseUid;
            EntityId = data.EntityId;
            Status = EnumUtils<UserStatusType>.Convert(data.Status, UserStatusType.Online, true, true);
        }
    }
    
}
