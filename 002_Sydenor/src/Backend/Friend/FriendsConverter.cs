/*
 * Converts backend contract data for friends into the app's own model types. ToOnlineState maps
 * the state and entity-type enums through private switches that send unlisted values to Unknown.
 * It then fills the ID field that matches the entity type. Both public converters return null for
 * null input.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Friend.Model;

namespace Sydenor.Backend.Friend
{
    public static class FriendsConverter
    {
        public static FriendCareerLevelStateData ToCareerLevel(this CareerSubLevelContractData value)
        {
            // Null in, null out, so a friend without a career level keeps a null CareerLevel
            // instead of failing.
            if (value == null)
            {
                return null;
            }

            var friendCareerLevelStateData = new FriendCareerLevelStateData
            {
                Id = value.Id,
                Title = value.Title,
                BadgeUrl = value.BadgeUrl
            };

            return friendCareerLevelStateData;
        }

        public static FriendOnlineStateData ToOnlineState(this FriendOnlineStateContractData value)
        {
            if (value == null)
            {
                return null;
            }

            var onlineState = new FriendOnlineStateData
            {
                State = value.State.ToOnlineStateType(),
                EntityType = value.EntityType.ToEntityType(),
                EntityTitle = value.EntityTitle,
                EntityImageUrl = value.EntityImageUrl
            };

            // The event ID is kept as the raw string, and the route ID is copied from its own
            // contract field rather than being parsed from EntityId.
            if (onlineState.EntityType == FriendOnlineStateEntityType.Event)
            {
                onlineState.EventId = value.EntityId;
                onlineState.RouteId = value.EntityRouteId;
            }

            // Route and workout IDs are parsed from EntityId. If parsing fails, for example on
            // "abc", the nullable ID stays null while the title and image are still kept.
            if (onlineState.EntityType == FriendOnlineStateEntityType.Route &&
                int.TryParse(value.EntityId, out var routeId))
            {
                onlineState.RouteId = routeId;
            }

            if (onlineState.EntityType == FriendOnlineStateEntityType.Workout &&
                int.TryParse(value.EntityId, out var workoutId))
            {
                onlineState.WorkoutId = workoutId;
            }

            return onlineState;
        }

        /// <summary>
        /// Each named contract value maps one to one. Any value not named in the switch becomes
        /// Unknown instead of throwing.
        /// </summary>
        private static FriendOnlineStateEntityType ToEntityType(this FriendOnlineStateEntityTypeContractData value)
        {
            return value switch
            {
                FriendOnlineStateEntityTypeContractData.None => FriendOnlineStateEntityType.None,
                FriendOnlineStateEntityTypeContractData.Route => FriendOnlineStateEntityType.Route,
                FriendOnlineStateEntityTypeContractData.Event => FriendOnlineStateEntityType.Event,
                FriendOnlineStateEntityTypeContractData.Workout => FriendOnlineStateEntityType.Workout,
                FriendOnlineStateEntityTypeContractData.Unknown => FriendOnlineStateEntityType.Unknown,
                _ => FriendOnlineStateEntityType.Unknown
            };
        }

        /// <summary>
        /// Same pattern as ToEntityType: named contract states map one to one, and any other value
        /// becomes Unknown.
        /// </summary>
        private static FriendOnlineState ToOnlineStateType(this FriendOnlineStateTypeContractData value)
        {
            return value switch
            {
                FriendOnlineStateTypeContractData.Offline => FriendOnlineState.Offline,
                FriendOnlineStateTypeContractData.Online => FriendOnlineState.Online,
                FriendOnlineStateTypeContractData.InTraining => FriendOnlineState.InTraining,
                FriendOnlineStateTypeContractData.InEvent => FriendOnlineState.InEvent,
                FriendOnlineStateTypeContractData.InWorkout => FriendOnlineState.InWorkout,
                FriendOnlineStateTypeContractData.Unknown => FriendOnlineState.Unknown,
                _ => FriendOnlineState.Unknown
            };
        }
    }
}
