/*
 * Handles a show-route deep link by moving to the dashboard on its route tab and then to the
 * detail screen of the route named in the message.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.DeepLink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Route.DeepLink
{
    public class ShowRouteResolver : DeepLinkMessageResolverBase<ShowRouteDeepLinkMessage>
    {
        protected override void Resolve(ShowRouteDeepLinkMessage message)
        {
            // The dashboard tab is navigated to before the detail screen, so the route detail is
            // reached from the route tab.
            Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.RouteTab));
            Screens.NavigateTo(new RouteDetailScreenAddress(message.RouteId, false));
        }
    }
}
