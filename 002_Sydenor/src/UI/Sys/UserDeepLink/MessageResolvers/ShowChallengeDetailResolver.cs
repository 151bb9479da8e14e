/*
 * Shows the detail screen of the challenge whose ID the deep link carries, and ignores links
 * without one.
 */
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowChallengeDetailResolver : DeepLinkMessageResolverBase<ShowChallengeDetailDeepLinkMessage>
    {
        protected override void Resolve(ShowChallengeDetailDeepLinkMessage message)
        {
            if (string.IsNullOrEmpty(message?.ChallengeId))
            {
                return;
            }

            // Push adds the detail screen on top of the current stack, while most other resolvers
            // here call NavigateTo.
            Screens.Push(new ChallengeDetailScreenAddress(message.ChallengeId));
        }
    }
}
