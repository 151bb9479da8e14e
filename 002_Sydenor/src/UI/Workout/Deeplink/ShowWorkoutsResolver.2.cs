/*
 * Resolves the workouts deep link by opening the dashboard on its workout tab. The message's
 * contents are not read.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.DeepLink
{
    public class ShowWorkoutsResolver : DeepLinkMessageResolverBase<ShowWorkoutsDeepLinkMessage>
    {
        private readonly AddressableScreensController screensController;

        public ShowWorkoutsResolver(AddressableScreensController screensController)
        {
            // A null controller is rejected at construction, so Resolve never navigates through a
            // missing controller.
            if (screensController == null)
            {
                throw new ArgumentNullException(nameof(screensController));
            }
            this.screensController = screensController;
        }

        protected override void Resolve(ShowWorkoutsDeepLinkMessage message)
        {
            screensController.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.WorkoutTab));
        }
    }
}
