/*
 * Mutable friend presence model. FriendsConverter sets EventId only for events, RouteId for events
 * and routes, and WorkoutId only for workouts; the rest stay null.
 */
namespace Sydenor.Backend.Friend.Model
{
    public class FriendOnlineStateData
    {
        public FriendOnlineState State { get; set; }
        public FriendOnlineStateEntityType EntityType { get; set; }
        public string EventId { get; set; }
        public int? RouteId { get; set; }
        public int? WorkoutId { get; set; }
        public string EntityTitle { get; set; }
        public string EntityImageUrl { get; set; }
    }
}
