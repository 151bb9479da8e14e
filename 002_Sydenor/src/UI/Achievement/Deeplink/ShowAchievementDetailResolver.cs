/*
 * Handles the achievement-detail deep link by navigating to the achievements screen first, then to
 * the detail screen for the message's AchievementId.
 */
using Sydenor.Backend.Achievement.Deeplink;
using Sydenor.Backend.Achievement.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Achievement.Deeplink
{
    public class ShowAchievementDetailResolver : DeepLinkMessageResolverBase<ShowAchievementDetailDeepLinkMessage>
    {
        protected override void Resolve(ShowAchievementDetailDeepLinkMessage message)
        {
            Screens.NavigateTo(new AchievementsScreenAddress());
            Screens.NavigateTo(new AchievementDetailScreenAddress(message.AchievementId));
        }
    }
}
