/*
 * Wraps a promo tile in a tile container that uses the parent address unchanged; unlike the custom
 * tile container, it adds no component.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Content.Model;

namespace Sydenor.Backend.Content.Container
{
    public class PromoTileContainer : TileContainer<PromoTileViewModel>
    {
        public PromoTileContainer(IAddressable parentAddress, PromoTileViewModel viewModel) : base(parentAddress, viewModel)
        {
        }
    }
}
