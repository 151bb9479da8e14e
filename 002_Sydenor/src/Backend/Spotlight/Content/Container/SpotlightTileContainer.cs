/*
 * Wraps a SpotlightTileViewModel in a tile container and reports a custom tile width. The address
 * is a relative ContentContainerAddress whose id joins the class type name, the view model type
 * name and the spotlight title. When a parent address is given, the new address is appended to it.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Spotlight.Model;
using Sydenor.UI.Common.Consts;

#nullable enable

namespace Sydenor.Backend.Spotlight.Content.Container
{
    public class SpotlightTileContainer : TileContainer<SpotlightTileViewModel>, ICustomWidthTileContainer
    {
        private static IAddressable CreateSpotlightTileAddress(SpotlightTileViewModel spotlight, IAddressable? parentAddress = null)
        {
            // Example: a title of Summer gives the id made of the full type name, then
            // -SpotlightTileViewModel-Summer, so two spotlights with the same title get the same
            // id.
            IAddressable address = new ContentContainerAddress(
                $"{typeof(SpotlightTileContainer)}-{nameof (SpotlightTileViewModel)}-{spotlight.Title}",
                null, AddressType.RelativeAddress);
            // The constructor always passes a parent, but the helper can also return the bare
            // relative address.
            if (parentAddress != null)
            {
                address = parentAddress.WithRelativePart(address);
            }
            return address;
        }

        public SpotlightTileContainer(IAddressable parentAddress, SpotlightTileViewModel route)
            : base(CreateSpotlightTileAddress(route, parentAddress), route)
        {
        }

        /// <summary>
        /// The shared spotlight tile width plus 24 units of extra width.
        /// </summary>
        public float TileWidth => Measures.Tiles.SpotlightTileWidth + 24f;
    }
}
