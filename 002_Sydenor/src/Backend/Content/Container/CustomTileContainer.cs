/*
 * Wraps a custom tile in a tile container whose address is the parent address extended through
 * WithComponent with the tile's Id.
 */
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;

namespace Sydenor.Backend.Content.Container
{
    public class CustomTileContainer : TileContainer<CustomTileViewModel>
    {
        public CustomTileContainer(IAddressable parentAddress, CustomTileViewModel tile) : base(parentAddress.WithComponent(tile.Id), tile)
        {
            
        }
    }
}
