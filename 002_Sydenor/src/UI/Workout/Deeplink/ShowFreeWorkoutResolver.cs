/*
 * Resolves the free-workout deep link by navigating to the free workout detail screen. Nothing in
 * the message is read.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;

namespace Sydenor.UI.Workout.DeepLink
{
    public class ShowFreeWorkoutResolver : DeepLinkMessageResolverBase<ShowFreeWorkoutDeepLinkMessage>
    {
        protected override void Resolve(ShowFreeWorkoutDeepLinkMessage message)
        {
            Screens.NavigateTo(new FreeWorkoutDetailScreenAddress());
        }
    }
}
