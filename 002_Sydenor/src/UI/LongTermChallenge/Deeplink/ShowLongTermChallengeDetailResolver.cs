/*
 * Resolves the deep link for showing a long-term challenge by navigating to the registered
 * long-term challenge detail page; the message contents are not read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.LongTermChallenge.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.LongTermChallenge.Deeplink
{
    public class ShowLongTermChallengeDetailResolver : DeepLinkMessageResolverBase<ShowLongTermChallengeDetailDeepLinkMessage>
    {
        protected override void Resolve(ShowLongTermChallengeDetailDeepLinkMessage message)
        {
            Screens.NavigateTo(AddressRegistry.DetailAddress.LongTermChallenge.Page);
        }
    }
}
