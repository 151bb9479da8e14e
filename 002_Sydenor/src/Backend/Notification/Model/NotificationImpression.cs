/*
 * None is the zero default, so an unset value reads as None.
 */
namespace Sydenor.Backend.Notification.Model
{
    public enum NotificationImpression
    {
        None = 0,
        Positive = 1,
        Negative = 2,
    }
}
