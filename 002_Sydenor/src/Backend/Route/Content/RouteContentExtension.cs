/*
 * Turns route overviews into tile containers that all share the given address, passing the
 * detailed-video-info flag to each tile view model.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.Content
{
    public static class RouteContentExtension
    {
        public static List<IContentContainer> ToContainerData(
            this IEnumerable<RouteOverview> routes,
            IAddressable address,
            bool addShowMore = false,
            bool showDetailedVideoInfo = false)
        {
            var containers = routes.Select(route => new RouteTileContainer(address, new RouteTileViewModel(route, showDetailedVideoInfo: showDetailedVideoInfo))).ToList<IContentContainer>();

            if (addShowMore)
            {
                // The show-more entry is added after all route tiles, so it always comes last.
                containers.AddShowMore(address);
            }

            return containers;
        }
    }
}
