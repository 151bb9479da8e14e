/*
 * Handles deep link messages for the achievements overview by navigating to the achievements
 * screen. The screens controller is checked in the constructor, so a null dependency throws at
 * creation rather than when the first link is resolved.
 */
using System;
using Sydenor.Backend.Career.Achievements.Content;
using Sydenor.Backend.Career.Achievements.Deeplink;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.UserProfile.Career.Achievement.Deeplink
{
    public class ShowAchievementsResolver : DeepLinkMessageResolverBase<ShowAchievementsDeepLinkMessage>
    {
        private readonly AddressableScreensController screensController;

        public ShowAchievementsResolver(AddressableScreensController screensController)
        {
            if (screensController == null)
                throw new ArgumentNullException(nameof(screensController));

            this.screensController = screensController;
        }

        protected override void Resolve(ShowAchievementsDeepLinkMessage message)
        {
            screensController.NavigateTo(new AchievementsScreenAddress());
        }
    }
}
