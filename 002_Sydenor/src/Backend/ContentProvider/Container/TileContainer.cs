/*
 * Base for tile containers whose data is a BaseTileViewModel subtype; ViewModel exposes that data
 * as the base type for ITileContainer.
 */
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public abstract class TileContainer<T> : BaseDataContentContainer<T>, ITileContainer where T : BaseTileViewModel
    {
        protected TileContainer(IAddressable address, T data) : base(address, data)
        {
        }

        public BaseTileViewModel ViewModel => Data;
    }
}
