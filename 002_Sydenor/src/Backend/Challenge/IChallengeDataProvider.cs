/*
 * Declares challenge data access: cached and fresh list queries with optional filters, a detail
 * lookup, registration calls that report success as a boolean, and explicit cache clearing or
 * reload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.Backend.Challenge
{
    public interface IChallengeDataProvider
    {
        void ClearCachedData();
        Task ForceReload();
        Task<IReadOnlyList<ChallengeItem>> GetChallengesAsync(ChallengesQueryFilter filter = null);
        Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync(ChallengesQueryFilter filter = null);
        Task<ChallengeItem> GetChallengeDetailAsync(string challengeId);
        Task<bool> RegisterToChallengeAsync(string challengeId);
        Task<bool> UnregisterFromChallengeAsync(string challengeId);
    }
}
