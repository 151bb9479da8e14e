/*
 * Common is zero, the default for an unset notification type.
 */
namespace Sydenor.Backend.Notification.Model
{
    public enum NotificationType
    {
        Common = 0,
        UserStatsOverview = 1,
        EntityCompleted = 2,
        UserInitiated = 3,
    }
}
