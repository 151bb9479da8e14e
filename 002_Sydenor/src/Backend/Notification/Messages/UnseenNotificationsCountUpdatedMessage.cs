/*
 * Carries the latest unseen-notification count as a single immutable value.
 */
namespace Sydenor.Backend.Notification.Messages
{
    public class UnseenNotificationsCountUpdatedMessage
    {
        public int UnseenNotificationsCount { get; }

        public UnseenNotificationsCountUpdatedMessage(int unseenNotificationsCount)
        {
            UnseenNotificationsCount = unseenNotificationsCount;
        }
    }
}
