/*
 * Handles the route segments trophies deep-link message by navigating to the trophies screen. The
 * message's contents are never read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.RouteSegments.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.UserProfile.Deeplink
{
    public class ShowRouteSegmentsTrophiesResolver : DeepLinkMessageResolverBase<ShowRouteSegmentsTrophiesDeeplinkMessage>
    {
        protected override void Resolve(ShowRouteSegmentsTrophiesDeeplinkMessage message) => Screens.NavigateTo(new BasicScreenAddress(ScreenType.TrophiesScreen));
    }
}
