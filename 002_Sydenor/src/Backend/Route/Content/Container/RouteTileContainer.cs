/*
 * Wraps a route tile view model in a tile container. Its address is "RouteTileContainer-" plus the
 * route id, nested under the parent address when one is given, and it always carries a "route-id"
 * parameter.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.Content.Container
{
    public class RouteTileContainer : TileContainer<RouteTileViewModel>
    {
        public RouteTileContainer(IAddressable parentAddress, RouteTileViewModel route) : base(CreateRouteTileAddress(route, parentAddress), route)
        {
        }

        private static IAddressable CreateRouteTileAddress(RouteTileViewModel route, IAddressable parentAddress = null)
        {
            IAddressable routeAddress = new ContentContainerAddress($"{nameof(RouteTileContainer)}-{route.RouteId}");
            if (parentAddress != null)
            {
                routeAddress = parentAddress.WithRelativePart(routeAddress);
            }
            
            return routeAddress.WithUpdatedParameter("route-id", route.RouteId);
        }
    }
}
