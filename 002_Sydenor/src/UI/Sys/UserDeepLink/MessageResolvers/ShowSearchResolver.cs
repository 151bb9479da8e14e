/*
 * Resolves the search deep link by navigating to the route search screen; the message's contents
 * are not read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowSearchResolver : DeepLinkMessageResolverBase<ShowSearchDeepLinkMessage>
    {
        protected override void Resolve(ShowSearchDeepLinkMessage message)
        {
            Screens.NavigateTo(new SearchRoutesScreenAddress());
        }
    }
}
