/*
 * Handles the show-routes deep link by navigating to the dashboard with its route tab selected;
 * the message's contents are not read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.DeepLink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Route.DeepLink
{
    public class ShowRoutesResolver : DeepLinkMessageResolverBase<ShowRoutesDeepLinkMessage>
    {
        protected override void Resolve(ShowRoutesDeepLinkMessage message)
        {
            Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.RouteTab));
        }
    }
}
