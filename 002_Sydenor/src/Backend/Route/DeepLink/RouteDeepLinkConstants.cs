/*
 * Holds RRCPreviewRouteId, a fixed route id set just below int.MaxValue.
 */
namespace Sydenor.Backend.Route.DeepLink
{
    public static class RouteDeepLinkConstants
    {
        public const int RRCPreviewRouteId = 2147483643;
    }
}
