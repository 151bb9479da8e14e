/*
 * App-side notification with its content, read status and the user's impression.
 */
using Sydenor.Backend.Notification.Model.Customizations;

namespace Sydenor.Backend.Notification.Model
{
    public class Notification
    {
        public string Id { get; set; }
        public NotificationType Type { get; set; }
        public NotificationStatus Status { get; set; }
        /// <summary>
        /// Settable only through SetImpression.
        /// </summary>
        public NotificationImpression UserImpression { get; private set; }
        /// <summary>
        /// Starts non-null, but the Has flags below still guard against Content being set to null.
        /// </summary>
        public NotificationContent Content { get; set; } = new NotificationContent();

        public bool HasContentToNotificationCenter => Content?.NotificationCenter != null;
        /// <summary>
        /// True only when the payload has the matching runtime type, not merely when one is
        /// present.
        /// </summary>
        public bool HasUserStatsPayload => Content?.NotificationCenter?.CustomPayload is NotificationUserStatsTeaserPayload;
        public bool HasEntityCompletedPopUpPayload => Content?.PopUp?.CustomPayload is NotificationEntityCompletedPopUpPayload;

        public void SetImpression(NotificationImpression impression) => UserImpression = impression;

        public void SetAsSeen() => Status = NotificationStatus.Seen;
    }
}
