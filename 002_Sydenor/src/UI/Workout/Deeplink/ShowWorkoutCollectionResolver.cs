/*
 * Resolves workout collection deep links using only behaviour inherited from the base collection
 * resolver.
 */
using Sydenor.Backend.Workout.Deeplink;
using Sydenor.UI.Sys.UserDeepLink.MessageResolvers;

namespace Sydenor.UI.Workout.Deeplink
{
    public class ShowWorkoutCollectionResolver : BaseShowCollectionResolver<ShowWorkoutCollectionDeepLinkMessage>
    {
    }
}
