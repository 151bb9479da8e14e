/*
 * Fetches challenge lists and details from the BFF challenge client and keeps each list in a
 * thread-safe dictionary, keyed by a string built from every field of the query filter.
 * GetChallengesAsync answers from that dictionary when the same filter was read before, and
 * otherwise falls through to GetFreshChallengesAsync, which always calls the client and overwrites
 * the entry. Registration calls go through one helper that clears the whole dictionary after
 * success and turns a failure into false. Every client call gets the operation token from the
 * cancellation provider, or no token when there is no provider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using NLog;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Common.Cancellation;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Challenges from the BFF. The list read for a filter is kept until a fresh read of that
    /// filter, ClearCachedData, or a registration change replaces it.
    /// </summary>
    public class ChallengeBffDataProvider : IChallengeDataProvider
    {
        private static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();

        private readonly IBffChallengeClient client;
        private readonly ICancellationSourceProvider cancellationSourceProvider;
        /// <summary>
        /// Keyed by CacheKey, so two filter objects with equal fields share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, IReadOnlyList<ChallengeItem>> cachedChallenges =
            new ConcurrentDictionary<string, IReadOnlyList<ChallengeItem>>();

        public ChallengeBffDataProvider(IBffChallengeClient client, ICancellationSourceProvider cancellationSourceProvider)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.cancellationSourceProvider = cancellationSourceProvider;
        }

        /// <summary>
        /// Read on every call, so a source recreated after cancellation is picked up; without a
        /// provider the calls can't be cancelled.
        /// </summary>
        private CancellationToken Token => cancellationSourceProvider?.GetOperationTokenSource()?.Token ?? CancellationToken.None;

        public void ClearCachedData() => cachedChallenges.Clear();

        public async Task ForceReload()
        {
            ClearCachedData();
            // Only the all-challenges filter is read again; other filters fill back in on their
            // next GetChallengesAsync.
            await GetFreshChallengesAsync();
        }

        public async Task<IReadOnlyList<ChallengeItem>> GetChallengesAsync(ChallengesQueryFilter filter = null)
        {
            // A null filter means all challenges and uses the same cache entry as an explicit
            // all-challenges filter.
            filter ??= ChallengesQueryFilter.CreateAllChallengesFilter();
            return cachedChallenges.TryGetValue(CacheKey(filter), out var challenges)
                ? challenges
                : await GetFreshChallengesAsync(filter);
        }

        public async Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync(ChallengesQueryFilter filter = null)
        {
            filter ??= ChallengesQueryFilter.CreateAllChallengesFilter();
            var data = await client.GetChallengesAsync(filter.Statuses, filter.MaxDaysBefore, filter.MaxDaysAfter,
                filter.IsCompleted, filter.IsSigned, ToParam(filter.OrderByType), ToParam(filter.OrderDirection),
                filter.Offset, filter.Limit, Token);
            // A null reply is cached as an empty list, so GetChallengesAsync won't ask again for
            // that filter until the cache is cleared.
            IReadOnlyList<ChallengeItem> challenges = data?.Select(c => new ChallengeItem(c)).ToList() ?? new List<ChallengeItem>();
            cachedChallenges[CacheKey(filter)] = challenges;
            return challenges;
        }

        public async Task<ChallengeItem> GetChallengeDetailAsync(string challengeId)
        {
            var data = await client.GetChallengeAsync(challengeId, Token);
            // Details skip the cache and always go to the client.
            return data == null ? null : new ChallengeItem(data);
        }

        public Task<bool> RegisterToChallengeAsync(string challengeId) =>
            ChangeRegistrationAsync(challengeId, () => client.RegisterToChallengeAsync(challengeId, Token));

        public Task<bool> UnregisterFromChallengeAsync(string challengeId) =>
            ChangeRegistrationAsync(challengeId, () => client.UnregisterFromChallengeAsync(challengeId, Token));

        /// <summary>
        /// A changed registration changes the lists (signed flags, counts), so they are dropped.
        /// </summary>
        private async Task<bool> ChangeRegistrationAsync(string challengeId, Func<Task> call)
        {
            try
            {
                await call();
                // Clears only after the call returns without throwing; a failed call keeps the
                // cache.
                ClearCachedData();
                return true;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Challenge registration change failed for {ChallengeId}: {Message}", challengeId, e.Message);
                return false;
            }
        }

        private static string ToParam(OrderType? orderType) => orderType switch
        {
            OrderType.StartDateTime => "startDateTime",
            OrderType.EndDateTime => "endDateTime",
            _ => null
        };

        /// <summary>
        /// The enum name in lower case; null when no direction is set.
        /// </summary>
        private static string ToParam(OrderDirection? direction) => direction?.ToString().ToLowerInvariant();

        /// <summary>
        /// Fields are joined with '|' and statuses with ','; null fields print as empty text, so a
        /// null status list and an empty one give the same key.
        /// </summary>
        private static string CacheKey(ChallengesQueryFilter f) =>
            string.Join("|", string.Join(",", f.Statuses ?? new List<ArApp.Bff.Model.Response.ChallengeContractStatus>()),
                f.MaxDaysBefore, f.MaxDaysAfter, f.IsCompleted, f.IsSigned, f.OrderByType, f.OrderDirection, f.Offset, f.Limit);
    }
}
