/*
 * Handles a workouts deep link by navigating to the dashboard with its workout tab selected; the
 * message's contents are not read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.Deeplink
{
    public class ShowWorkoutsResolver : DeepLinkMessageResolverBase<ShowWorkoutsDeepLinkMessage>
    {
        protected override void Resolve(ShowWorkoutsDeepLinkMessage message)
        {
            Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.WorkoutTab));
        }
    }
}
