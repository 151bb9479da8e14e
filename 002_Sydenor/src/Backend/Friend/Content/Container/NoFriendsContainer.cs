/*
 * Content container that carries only an address and passes null data to its base, for when no
 * friend content exists.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Friend.Content.Container
{
    public class NoFriendsContainer : BaseDataContentContainer<IContentData>
    {
        public NoFriendsContainer(IAddressable address)
            : base(address, null) { }
    }
}
