/*
 * Handles the show-friends deep link by navigating to the friends overview screen; the message's
 * contents are not read.
 */
using Sydenor.Backend.Friend.DeepLink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.Backend.ContentProvider;

namespace Sydenor.UI.Friend.DeepLink
{
    public class ShowFriendsResolver : DeepLinkMessageResolverBase<ShowFriendsDeepLinkMessage>
    {
        protected override void Resolve(ShowFriendsDeepLinkMessage message)
        {
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.FriendsOverviewScreen));
        }
    }
}
