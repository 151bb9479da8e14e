/*
 * Handles a slope-control workout deep link by navigating to the slope-control workout detail
 * screen; no field of the message is read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.Deeplink
{
    public class ShowSlopeControlWorkoutResolver : DeepLinkMessageResolverBase<ShowSlopeControlWorkoutDeepLinkMessage>
    {
        protected override void Resolve(ShowSlopeControlWorkoutDeepLinkMessage message)
        {
            Screens.NavigateTo(new SlopeControlWorkoutDetailScreenAddress());
        }
    }
}
