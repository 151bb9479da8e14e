/*
 * Friend presence states and the kind of entity a friend is busy with; both use 99 for Unknown.
 */
namespace Sydenor.Backend.Friend.Model
{
    public enum FriendOnlineState
    {
        Offline = 1,
        Online = 2,
        InTraining = 3,
        InEvent = 4,
        InWorkout = 5,
        Unknown = 99
    }

    public enum FriendOnlineStateEntityType
    {
        None = 0,
        Route = 1,
        Event = 2,
        Workout = 3,
        Unknown = 99
    }
}
