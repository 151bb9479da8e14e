/*
 * Wraps a redirection view model as a tile whose address is the parent address plus the fixed
 * component "ftp-tile".
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.Content.Container
{
    public class FtpTileContainer : TileContainer<AddressRedirectionViewModel>
    {
        public FtpTileContainer(IAddressable parentAddress, AddressRedirectionViewModel data) : base(parentAddress.WithComponent("ftp-tile"), data)
        {
        }
    }
}
