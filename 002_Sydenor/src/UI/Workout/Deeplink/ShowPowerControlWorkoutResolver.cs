/*
 * Handles a power-control workout deep link by navigating to the power-control workout detail
 * screen; no field of the message is read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.Deeplink
{
    public class ShowPowerControlWorkoutResolver : DeepLinkMessageResolverBase<ShowPowerControlWorkoutDeepLinkMessage>
    {
        protected override void Resolve(ShowPowerControlWorkoutDeepLinkMessage message)
        {
            Screens.NavigateTo(new PowerControlWorkoutDetailScreenAddress());
        }
    }
}
