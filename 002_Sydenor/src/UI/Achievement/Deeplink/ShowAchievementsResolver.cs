/*
 * Handles the achievements deep link by navigating to the achievements screen; nothing in the
 * message is read.
 */
using Sydenor.Backend.Achievement.Content;
using Sydenor.Backend.Achievement.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Achievement.Deeplink
{
    public class ShowAchievementsResolver : DeepLinkMessageResolverBase<ShowAchievementsDeepLinkMessage>
    {
        protected override void Resolve(ShowAchievementsDeepLinkMessage message)
        {
            Screens.NavigateTo(new AchievementsScreenAddress());
        }
    }
}
