/*
 * Resolves the dashboard deep link by navigating to the dashboard on its home tab; the message's
 * contents are not used.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowDashboardResolver : DeepLinkMessageResolverBase<ShowDashboardDeepLinkMessage>
    {
        protected override void Resolve(ShowDashboardDeepLinkMessage message)
        {
            Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.HomeTab));
        }
    }
}
