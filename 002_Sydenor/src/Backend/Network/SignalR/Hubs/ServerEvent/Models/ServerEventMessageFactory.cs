/*
 * Maps server payloads to app messages for ServerEventHub. EntityUpdate payloads are chosen by
 * their Name string. Both invitation names produce EventInvitationUpdatedMessage, and only
 * "invitation-created" passes true. A null name throws ArgumentNullException and any other unknown
 * name throws ArgumentException, which the hub catches and logs. Friend status payloads are
 * wrapped directly.
 */
using System;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FriendStatusUpdated;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models
{
    public static class ServerEventMessageFactory
    {
        public static IServerEventMessage CreateMessage(EntityUpdateMessageData message)
        {
            // Matching is exact and case-sensitive, so "Activity-Completed" falls to the
            // unsupported branch.
            return message.Name switch
            {
                "activity-completed" => new ActivityCompletedMessage(message),
                "activity-created" => new ActivityCreatedMessage(message),
                "challenge-joined" => new ChallengeJoinedMessage(message),
                "subscription-initialized" => new SubscriptionInitializedMessage(message),
                "invitation-state-changed" => new EventInvitationUpdatedMessage(message, false),
                "invitation-created" => new EventInvitationUpdatedMessage(message, true),
                "notification-created" => new NotificationCreatedMessage(message),
                null => throw new ArgumentNullException(nameof(message.Name)),
                _ => throw new ArgumentException(
                    "Unsupported value of parameter Name. Value [" + message.Name + "] not supported")
            };
        }

        public static FriendStatusUpdatedMessage CreateMessage(FriendStatusUpdatedMessageData message)
        {
            return new FriendStatusUpdatedMessage(message);
        }
    }
}
