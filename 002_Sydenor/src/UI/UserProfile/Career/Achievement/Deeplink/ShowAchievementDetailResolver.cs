/*
 * Handles deep link messages for a single achievement by opening the achievements list and then
 * the detail screen for the message's achievement id. The constructor rejects a null screens
 * controller, so a missing dependency fails when the resolver is created rather than when a link
 * arrives.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements.Content;
using Sydenor.Backend.Career.Achievements.Deeplink;
using Sydenor.Backend.Career.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Sys.UserDeepLink;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.UserProfile.Career.Achievement.Deeplink
{
    public class ShowAchievementDetailResolver : DeepLinkMessageResolverBase<ShowAchievementDetailDeepLinkMessage>
    {
        private readonly AddressableScreensController screensController;

        public ShowAchievementDetailResolver(AddressableScreensController screensController)
        {
            this.screensController = screensController ?? throw new ArgumentNullException(nameof(screensController));
        }

        protected override void Resolve(ShowAchievementDetailDeepLinkMessage message)
        {
            // Order matters here: the detail screen is requested after the list, so it is the last
            // navigation made.
            screensController.NavigateTo(new AchievementsScreenAddress());
            screensController.NavigateTo(new AchievementDetailScreenAddress(message.AchievementId));
        }
    }
}
