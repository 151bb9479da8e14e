/*
 * Front for challenge data: reads pass straight through to the data provider, so caching follows
 * that provider's rules. Route and workout lookups read the planned-and-running list, optionally
 * only the user's registrations, and keep the challenges that have a matching segment. A
 * registration change publishes a message on a background thread only when the provider reports
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Challenge.Message;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Challenge reads go to the data provider; a registration change that succeeds publishes
    /// ChallengeRefreshedMessage for that challenge.
    /// </summary>
    public class ChallengeManager : IChallengeManager
    {
        private readonly IChallengeDataProvider dataProvider;
        /// <summary>
        /// May be null, in which case registration changes publish nothing.
        /// </summary>
        private readonly IEventAggregator messenger;

        public ChallengeManager(IChallengeDataProvider dataProvider, IEventAggregator messenger)
        {
            this.dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            this.messenger = messenger;
        }

        public void ClearCachedData() => dataProvider.ClearCachedData();

        public Task<IReadOnlyList<ChallengeItem>> GetChallengesAsync(ChallengesQueryFilter filter = null) =>
            dataProvider.GetChallengesAsync(filter);

        public Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync(ChallengesQueryFilter filter = null) =>
            dataProvider.GetFreshChallengesAsync(filter);

        public Task<ChallengeItem> GetChallengeDetailAsync(string challengeId) =>
            dataProvider.GetChallengeDetailAsync(challengeId);

        public Task<IReadOnlyList<ChallengeItem>> GetRouteChallengesAsync(int routeId, bool userRegistered = false) =>
            GetChallengesWithSegmentAsync(s => s.RouteId == routeId, userRegistered);

        public Task<IReadOnlyList<ChallengeItem>> GetWorkoutChallengesAsync(int workoutId, bool userRegistered = false) =>
            GetChallengesWithSegmentAsync(s => s.WorkoutId == workoutId, userRegistered);

        public async Task RegisterToChallengeAsync(string id)
        {
            // The provider returns false instead of throwing on failure, so listeners hear only
            // about changes that took effect.
            if (await dataProvider.RegisterToChallengeAsync(id))
                messenger?.PublishOnBackgroundThread(new ChallengeRefreshedMessage(id));
        }

        public async Task UnregisterFromChallengeAsync(string id)
        {
            if (await dataProvider.UnregisterFromChallengeAsync(id))
                messenger?.PublishOnBackgroundThread(new ChallengeRefreshedMessage(id));
        }

        /// <summary>
        /// Planned and running challenges (only the user's when userRegistered) that have a
        /// segment matching the predicate.
        /// </summary>
        private async Task<IReadOnlyList<ChallengeItem>> GetChallengesWithSegmentAsync(Func<ChallengeSegmentItem, bool> matches, bool userRegistered)
        {
            // Both filters are fixed, so repeated route or workout lookups reuse the provider's
            // cached list instead of calling the back end each time.
            var filter = userRegistered
                ? ChallengesQueryFilter.CreateAllActualChallengesWithRegistrationFilter(true)
                : ChallengesQueryFilter.CreateAllActualChallengesFilter();
            var challenges = await dataProvider.GetChallengesAsync(filter);
            // Challenges without segments are dropped, because the null-conditional gives null,
            // which is not equal to true.
            return challenges.Where(c => c.ChallengeSegments?.Any(matches) == true).ToList();
        }
    }
}
