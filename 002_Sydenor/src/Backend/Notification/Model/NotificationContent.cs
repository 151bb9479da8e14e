/*
 * Holds the two ways a notification can be shown: a notification-centre entry, optionally with a
 * teaser, and a pop-up. Each has its own image, text and action list. Either section may be null
 * when the server sent none, and the Has flags let views skip parts that are missing.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Notification.Model
{
    public class NotificationContent
    {
        /// <summary>
        /// Null when the notification has no centre entry.
        /// </summary>
        public NotificationCenterContent NotificationCenter { get; set; }
        /// <summary>
        /// Null when the notification has no pop-up, and then the pop-up controller is never sent
        /// it.
        /// </summary>
        public NotificationPopUpContent PopUp { get; set; }
    }

    public class NotificationCenterContent
    {
        public string Message { get; set; }
        public string ImageUrl { get; set; }
        public string SubImageUrl { get; set; }
        public NotificationTeaser Teaser { get; set; }
        public List<NotificationAction> Actions { get; set; }
        /// <summary>
        /// NotificationManager puts a NotificationUserStatsTeaserPayload here when the server sends
        /// user stats, otherwise null, so readers must check the type.
        /// </summary>
        public object CustomPayload { get; set; }

        public bool HasImage => !string.IsNullOrEmpty(ImageUrl);
        public bool HasSubImage => !string.IsNullOrEmpty(SubImageUrl);
        public bool HasTeaser => Teaser != null;
        /// <summary>
        /// Treats a null list and an empty list alike, so a view shows the action row only when at
        /// least one action exists.
        /// </summary>
        public bool HasActions => Actions != null && Actions.Count > 0;
    }

    public class NotificationTeaser
    {
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public List<NotificationAction> Actions { get; set; }

        public bool HasActions => Actions != null && Actions.Count > 0;
    }

    public class NotificationPopUpContent
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string ImageUrl { get; set; }
        public List<NotificationAction> Actions { get; set; }
        /// <summary>
        /// Holds a NotificationEntityCompletedPopUpPayload when the server reports a completed
        /// entity, otherwise null.
        /// </summary>
        public object CustomPayload { get; set; }
    }
}
