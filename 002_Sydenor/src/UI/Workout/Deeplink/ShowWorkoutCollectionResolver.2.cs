/*
 * Deep-link resolver for workout collections. All resolution comes from
 * BaseShowCollectionResolver, which receives the screens controller.
 */
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Sys.UserDeepLink.MessageResolvers;
using Sydenor.Backend.Workout.Deeplink;

namespace Sydenor.UI.Workout.DeepLink
{
    public class ShowWorkoutCollectionResolver : BaseShowCollectionResolver<ShowWorkoutCollectionDeepLinkMessage>
    {
        public ShowWorkoutCollectionResolver(AddressableScreensController screenController) : base(screenController)
        {
        }
    }
}
