/*
 * Navigates to the career screen for its deep link; the message carries no data this resolver
 * reads.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowCareerResolver : DeepLinkMessageResolverBase<ShowCareerDeepLinkMessage>
    {
        protected override void Resolve(ShowCareerDeepLinkMessage message)
        {
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.Career));
        }
    }
}
