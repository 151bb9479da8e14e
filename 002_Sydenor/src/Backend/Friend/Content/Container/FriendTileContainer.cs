/*
 * Wraps one friend's view model in a tile container whose address is derived from the friend's
 * Firebase UID. The static helper runs before the base constructor. It nests the tile address
 * under the parent address when one is given, then adds a friend-id parameter. The constructor
 * then records the friend's online flag.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Friend.Model;

namespace Sydenor.Backend.Friend.Content.Container
{
    public class FriendTileContainer : TileContainer<FriendViewModel>
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public bool Online { get; }

        public FriendTileContainer(IAddressable address, FriendViewModel friend)
            : base(CreateFriendTileAddress(friend, address), friend)
        {
            // Every state except Offline counts as online here, including InWorkout, InTraining,
            // InEvent and Unknown.
            Online = friend.Data.OnlineState.State != FriendOnlineState.Offline;
        }

        private static IAddressable CreateFriendTileAddress(FriendViewModel friend, IAddressable parentAddress = null)
        {
            IAddressable address = new ContentContainerAddress(
                $"{typeof(FriendTileContainer)}-{friend.Data.FirebaseUid}",
                null,
                AddressType.RelativeAddress
            );

            if (parentAddress != null)
            {
                address = parentAddress.WithRelativePart(address);
            }

            return address.WithUpdatedParameter("friend-id", friend.Data.FirebaseUid);
        }
    }
}
