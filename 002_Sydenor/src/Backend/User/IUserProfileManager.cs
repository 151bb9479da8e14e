/*
 * Contract for reading and editing a user profile, with editing done through IDataEditable and
 * IUserProfileUpdater. It also covers public profile search and lookup by uid, clearing cached
 * data, FTP estimation and reset, and training zones. Several queries come as synchronous and
 * Task-returning pairs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.User
{
    public interface IUserProfileManager : IDataEditable<IUserProfileUpdater>
    {
        Task<IUserProfile> GetUserAsync(bool force = false, CancellationToken ct = default);
        /// <summary>
        /// Synchronous counterpart of GetUserAsync, in the same way that GetByUid and GetUserZones
        /// pair with their async versions.
        /// </summary>
        IUserProfile GetUser();
        Task<List<IPublicUserProfile>> SearchUser(string userName, CancellationToken ct = default);
        IPublicUserProfile GetByUid(string firebaseUid);
        Task<IPublicUserProfile> GetByUidAsync(string firebaseUid);
        Task ClearCachedDataAsync();
        Task<int> GetEstimatedUserFtpAsync(CancellationToken ct = default);
        Task ResetUserFtpAsync(CancellationToken ct = default);
        Task<IUserZonesContainer> GetUserZonesAsync(CancellationToken ct = default);
        IUserZonesContainer GetUserZones();
        Task<IUserProfile> InitAsync(int attempts = 1);
    }
}
