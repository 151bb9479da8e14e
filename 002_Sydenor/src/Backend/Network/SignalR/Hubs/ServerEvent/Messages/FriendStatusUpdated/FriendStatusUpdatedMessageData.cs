/*
 * Shape of the FriendStatusUpdated server payload, bound through System.Text.Json property names;
 * status arrives as text and FriendStatusUpdatedMessage converts it.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FriendStatusUpdated
{
    public class FriendStatusUpdatedMessageData
    {
        [JsonPropertyName("friendFirebaseUID")] 
        public string FriendFirebaseUid { get; set; }

        ///<see cref="Sydenor.Backend.UserStatus.Model.UserStatusType"/>
        [JsonPropertyName("status")] 
        public string Status { get; set; }

        [JsonPropertyName("entityId")] public string EntityId { get; set; }
    }
}
