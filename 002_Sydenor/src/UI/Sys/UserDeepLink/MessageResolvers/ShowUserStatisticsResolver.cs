/*
 * Resolves the user statistics deep link by navigating to the user profile screen address built
 * with true.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowUserStatisticsResolver : DeepLinkMessageResolverBase<ShowUserStatisticsDeepLinkMessage>
    {
        protected override void Resolve(ShowUserStatisticsDeepLinkMessage message)
        {
            Screens.NavigateTo(new UserProfileScreenAddress(true));
        }
    }
}
