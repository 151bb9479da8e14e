/*
 * Wraps a single garage item view model as a tile container. Its address is the parent's address
 * extended with a component made of this type's name and the item's string form.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.NewContent.Model;

namespace Sydenor.Backend.NewContent.Content.Container
{
    public class NewContentGarageItemTileContainer : TileContainer<GarageItemViewModel>
    {
        public NewContentGarageItemTileContainer(IAddressable parentAddress, GarageItemViewModel garageItemData) : base(
            parentAddress.WithComponent(
                $"{typeof(NewContentGarageItemTileContainer)}-{garageItemData}"), garageItemData)
        {
        }
    }
}
