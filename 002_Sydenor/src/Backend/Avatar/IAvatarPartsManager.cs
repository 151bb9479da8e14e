using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Manager for avatar parts. Provides methods to get all available parts, get part by id, get all genders.
    /// Also provides method to clear cached data.
    /// </summary>
    public interface IAvatarPartsManager
    {
        /// <summary>
        /// Async form of GetAllAvailableParts; the token only stops this caller's wait and fetch.
        /// </summary>
        Task<AllAvatarPartsData> GetAllAvailablePartsAsync(CancellationToken ct = default);
        AllAvatarPartsData GetAllAvailableParts();
        Task<PartDetailData> GetPartAsync(string partId, CancellationToken ct = default);
        PartDetailData GetPart(string partId);
        Task<AllAvatarGendersData> GetAllGendersAsync(CancellationToken ct = default);
        /// <summary>
        /// Drops the cached part data so the next query fetches it again.
        /// </summary>
        Task ClearAsync();
    }
}
