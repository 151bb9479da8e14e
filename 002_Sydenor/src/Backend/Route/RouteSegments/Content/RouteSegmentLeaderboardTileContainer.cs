using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.RouteSegments.Model;

namespace Sydenor.Backend.Route.RouteSegments.Content
{
    /// <summary>
    /// Container for RouteSegmentLeaderboardTile.
    /// </summary>
    public class RouteSegmentLeaderboardTileContainer : TileContainer<RouteSegmentLeaderboardTileViewModel>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentAddress">Address of the parent content.</param>
        public RouteSegmentLeaderboardTileContainer(
            IAddressable parentAddress,
            RouteSegmentLeaderboardTileViewModel vm)
            : base(
                parentAddress
                    .WithComponent($"{typeof(RouteSegmentLeaderboardTileContainer)}-{vm.Id}")
                    .WithUpdatedParameter(
                        "segment-id",
                        vm.Id),
                vm)
        {
        }
    }
}
