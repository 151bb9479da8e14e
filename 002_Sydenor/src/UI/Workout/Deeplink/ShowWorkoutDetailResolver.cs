/*
 * Handles a workout detail deep link by navigating to the detail screen for the workout whose id
 * the message carries; only that id is read.
 */
using Sydenor.Backend.Workout.Content;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.Deeplink
{
    public class ShowWorkoutDetailResolver : DeepLinkMessageResolverBase<ShowWorkoutDetailDeepLinkMessage>
    {
        protected override void Resolve(ShowWorkoutDetailDeepLinkMessage message)
        {
            Screens.NavigateTo(new WorkoutDetailScreenAddress(message.WorkoutId));
        }
    }
}
