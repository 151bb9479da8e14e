/*
 * Declares challenge queries and registration for callers, including lookups scoped to a route or
 * workout id, plus enums for sort direction and the date field to sort by.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.Backend.Challenge
{
    public interface IChallengeManager
    {
        Task<IReadOnlyList<ChallengeItem>> GetChallengesAsync(ChallengesQueryFilter filter = null);
        Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync(ChallengesQueryFilter filter = null);
        Task<ChallengeItem> GetChallengeDetailAsync(string challengeId);
        Task<IReadOnlyList<ChallengeItem>> GetRouteChallengesAsync(int routeId, bool userRegistered = false);
        Task<IReadOnlyList<ChallengeItem>> GetWorkoutChallengesAsync(int workoutId, bool userRegistered = false);
        /// <summary>
        /// Unlike the data provider's registration methods, these return no success flag, only a
        /// task to await.
        /// </summary>
        Task RegisterToChallengeAsync(string id);
        Task UnregisterFromChallengeAsync(string id);
    }

    public enum OrderDirection
    {
        Asc,
        Desc
    }

    public enum OrderType
    {
        StartDateTime,
        EndDateTime
    }
}
