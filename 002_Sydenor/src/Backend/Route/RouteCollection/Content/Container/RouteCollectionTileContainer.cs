using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.RouteCollection.Model;

namespace Sydenor.Backend.Route.RouteCollection.Content.Container
{
    /// <summary>
    /// Container for a single RouteCollectionTile.
    /// </summary>
    public class RouteCollectionTileContainer : TileContainer<RouteCollectionTileViewModel>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentAddress">Address of the parent content.</param>
        public RouteCollectionTileContainer(
            IAddressable parentAddress,
            RouteCollectionTileViewModel collection)
            : base(
                parentAddress
                    .WithComponent($"{typeof(RouteCollectionTileContainer)}-{collection.Slug}")
                    .WithUpdatedParameter(
                        "collection-slug",
                        collection.Slug),
                collection)
        {
        }
    }
}
