/*
 * Reuses the shared show-collection resolver for route collection deep-link messages without
 * changes.
 */
using Sydenor.Backend.Route.DeepLink;
using Sydenor.UI.Sys.UserDeepLink.MessageResolvers;

namespace Sydenor.UI.Route.DeepLink
{
    public class ShowRouteCollectionResolver : BaseShowCollectionResolver<ShowRouteCollectionDeepLinkMessage>
    {
    }
}
