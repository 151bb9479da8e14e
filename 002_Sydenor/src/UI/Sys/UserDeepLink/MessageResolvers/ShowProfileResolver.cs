/*
 * Resolves the profile deep link by navigating to the user profile screen; the message itself
 * carries nothing that is used.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowProfileResolver : DeepLinkMessageResolverBase<ShowProfileDeepLinkMessage>
    {
        protected override void Resolve(ShowProfileDeepLinkMessage message)
        {
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.UserProfile));
        }
    }
}
