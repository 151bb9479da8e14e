/*
 * Resolves the garage deep link by navigating to the avatar presets screen; no data from the
 * message is used.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowGarageResolver : DeepLinkMessageResolverBase<ShowGarageDeepLinkMessage>
    {
        protected override void Resolve(ShowGarageDeepLinkMessage message)
        {
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.AvatarPresets));
        }
    }
}
