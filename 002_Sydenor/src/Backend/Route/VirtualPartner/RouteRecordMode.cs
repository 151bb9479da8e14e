/*
 * Route record mode with fixed values; Unspecified is zero, so it is the default.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum RouteRecordMode
    {
        Unspecified = 0,
        TimeTrial = 1,
        Normal = 2
    }
}
