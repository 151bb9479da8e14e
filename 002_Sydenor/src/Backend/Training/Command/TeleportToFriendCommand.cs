/*
 * Carries a request to move the rider to a friend on a route. The constructor used sets Type: two
 * arguments give TeleportToFriend, three give FollowFriend with an EventId.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.Backend.Training.Command
{
    public class TeleportToFriendCommand : IAppCommand
    {
        public enum TeleportType
        {
            TeleportToFriend,
            FollowFriend
        }
        public TeleportType Type { get;  }
        public string FriendFirebaseUid { get; }
        public int RouteId { get; }
        public string EventId { get; }
        
        public TeleportToFriendCommand(string friendFirebaseUid, int routeId)
        {
            Type = TeleportType.TeleportToFriend;
            FriendFirebaseUid = friendFirebaseUid;
            RouteId = routeId;
        }
        
        /// <summary>
        /// Only this overload sets EventId; after the two-argument constructor it stays null.
        /// </summary>
        public TeleportToFriendCommand(string friendFirebaseUid, int routeId, string eventId)
        {
            Type = TeleportType.FollowFriend;
            FriendFirebaseUid = friendFirebaseUid;
            RouteId = routeId;
            EventId = eventId;
        }
    }
}
