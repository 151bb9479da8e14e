/*
 * Immutable command that names a collection by address and lists the tile containers to remove
 * from it.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Common.Command
{
    public class RemoveFromCollectionCommand : IAppCommand
    {
        public IAddressable CollectionAddress { get; }

        public ITileContainer[] ContainersToRemove { get; }

        /// <summary>
        /// Called with no containers, ContainersToRemove is an empty array rather than null.
        /// </summary>
        public RemoveFromCollectionCommand(IAddressable collectionAddress, params ITileContainer[] containersToRemove)
        {
            CollectionAddress = collectionAddress;
            ContainersToRemove = containersToRemove;
        }
    }
}
