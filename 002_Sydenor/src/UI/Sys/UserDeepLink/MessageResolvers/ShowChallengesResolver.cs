/*
 * Resolves the challenges deep link by navigating to the dashboard with its challenges tab
 * selected; nothing from the message is read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowChallengesResolver : DeepLinkMessageResolverBase<ShowChallengesDeepLinkMessage>
    {
        protected override void Resolve(ShowChallengesDeepLinkMessage message)
        {
            Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.ChallengesTab));
        }
    }
}
