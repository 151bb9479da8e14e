/*
 * Carries the notifications to show as pop-ups; the list is kept by reference, not copied.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Notification.Messages
{
    public class NewNotificationPopUpsMessage
    {
        public List<Model.Notification> Notifications { get; }

        public NewNotificationPopUpsMessage(List<Model.Notification> notifications)
        {
            Notifications = notifications;
        }
    }
}
