/*
 * Sort keys for route lists. The values are implicit, so inserting a member shifts the numbers of
 * every member after it.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RouteOrderType
    {
        Rating,
        Distance,
        Duration,
        Elevation,
        Riders,
        Name,
        NoOrderType,
        MaxGrade,
    }
}
