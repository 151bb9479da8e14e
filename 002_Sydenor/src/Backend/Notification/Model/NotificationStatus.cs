/*
 * Unseen is zero, so a default-initialised status reads as Unseen.
 */
namespace Sydenor.Backend.Notification.Model
{
    public enum NotificationStatus
    {
        Unseen = 0,
        Seen = 1,
    }
}
