/*
 * Friend list access: full list, single friend, pages, counts, and sending, accepting or rejecting
 * friend requests, all async and cancellable.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Friend.Model;

namespace Sydenor.Backend.Friend
{
    public interface IFriendManager
    {
        /// <summary>
        /// Page size used by GetFriendsPageAsync when no limit is given.
        /// </summary>
        public const int DefaultPageSize = 10;

        Task<List<FriendData>> GetAllFriendsAsync(CancellationToken ct = default);

        Task<FriendData> GetFriendAsync(string friendUid, CancellationToken ct = default);

        /// <summary>
        /// Offset 0 with the default limit asks for the first 10 friends; the next page starts at
        /// offset 10.
        /// </summary>
        Task<List<FriendData>> GetFriendsPageAsync(int offset = 0, int limit = DefaultPageSize, CancellationToken ct = default);

        Task<FriendsCountData> GetFriendsCountsAsync(CancellationToken ct = default);

        Task SendFriendRequestAsync(string toFirebaseUid, CancellationToken ct = default);

        Task<FriendData> AcceptFriendRequest(string requestId, CancellationToken ct = default);

        Task RejectFriendRequest(string requestId, CancellationToken ct = default);
    }
}
