/*
 * Serves the user's weekly goals from a per-user cache whose item provider is given the weekly
 * goals client, and claims single goals and the full-completion reward through that client. Every
 * read uses the one key "weekly_goals_cache_item": GetWeeklyGoals reads synchronously, and
 * GetWeeklyGoalsAsync may load or force a refresh. A successful claim, a successful activity
 * upload or a remote settings change clears the whole cache and then raises CacheInvalidated. As a
 * user data loader it does not make startup wait, and it starts a background load only when no
 * goals are cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.WeeklyGoal.Cache;
using Sydenor.Backend.WeeklyGoal.Model;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using NLog;

namespace Sydenor.Backend.WeeklyGoal
{
    public class WeeklyGoalManager : EventAggregatorSubscriber,
        IHandle<ActivityUploadStatusMessage>,
        IHandle<UserSettingsRemoteChangedMessage>,
        IUserDataLoader
    {
        /// <summary>
        /// ClaimReward sends this id to the same claim call used for single goals.
        /// </summary>
        public const string FullCompletionRewardId = "all-weekly-goals";

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly TimeSpan CacheLifeTime = TimeSpan.FromDays(7);
        private static readonly TimeSpan CacheValidity = TimeSpan.FromHours(1);

        private const string CacheName = "weekly_goals";

        private readonly ISydenorCache<WeeklyGoalsContractData> cache;
        private readonly IBffWeeklyGoalsClient weeklyGoalsClient;

        public event Action CacheInvalidated;

        public bool WaitForDataInit => false;

        public WeeklyGoalManager(
            string firebaseUid,
            IBffWeeklyGoalsClient weeklyGoalsClient,
            ISydenorCacheBuilderFactory cacheBuilderFactory,
            ICurrentDateTimeProvider dateTimeProvider)
            : base(null, true)
        {
            this.weeklyGoalsClient = weeklyGoalsClient ?? throw new ArgumentNullException(nameof(weeklyGoalsClient));

            if (cacheBuilderFactory == null)
                throw new ArgumentNullException(nameof(cacheBuilderFactory));

            if (dateTimeProvider == null)
                throw new ArgumentNullException(nameof(dateTimeProvider));

            // The cache is tied to the user id, with a default lifetime of 7 days and a default
            // item validity of 1 hour, and stored data is invalidated at start-up.
            cache = cacheBuilderFactory.GetStringCacheBuilder<WeeklyGoalsContractData>(CacheName,
                    setup => new WeeklyGoalCacheItemProvider(setup, weeklyGoalsClient, dateTimeProvider))
                .WithFirebaseUid(firebaseUid)
                .WithDefaultLifeTime(CacheLifeTime)
                .WithDefaultItemTimeValidity(CacheValidity)
                .WithInvalidateDataOnStartUp()
                .Build();
        }

        /// <summary>
        /// Gets the list of weekly goals from the cache without performing async calls.
        /// </summary>
        /// <returns>List of <see cref="WeeklyGoalData"/> or null if not available.</returns>
        public List<WeeklyGoalData> GetWeeklyGoals()
        {
            // Returns null when nothing is cached or when the cached contract has no goal list.
            var weeklyGoalsContractData = cache.Get("weekly_goals_cache_item");
            return weeklyGoalsContractData?.WeeklyGoals?.Select(g => new WeeklyGoalData(g)).ToList();
        }

        /// <summary>
        /// Gets the list of weekly goals. First checks the cache, then loads the list from the network as a last resort.
        /// </summary>
        /// <returns>A tuple containing the list of <see cref="WeeklyGoalData"/> on success, or null if loading fails.</returns>
        public async Task<(List<WeeklyGoalData> goals, AllGoalsRewardData? reward)> GetWeeklyGoalsAsync(bool requireFresh = false, CancellationToken ct = default)
        {
            try
            {
                var data = requireFresh
                    ? await cache.GetForceRefreshAsync("weekly_goals_cache_item", ct)
                    : await cache.GetAsync("weekly_goals_cache_item", ct);

                // goals is null when data or its list is null, and reward is null when no
                // full-completion reward came back.
                var goals = data?.WeeklyGoals?.Select(g => new WeeklyGoalData(g)).ToList();
                var reward = data?.FullCompletionReward != null
                    ? new AllGoalsRewardData(data.FullCompletionReward)
                    : null;
                return (goals, reward);
            }
            catch (Exception e)
            {
                // Any failure, including cancellation through ct, is logged and ends in (null,
                // null) instead of throwing.
                Log.Warn(e, "Unable to load weekly goals data {Cause}", e.Message);
            }

            return (null, null);
        }

        public async Task<bool> ClaimWeeklyGoal(string weeklyGoalId, CancellationToken ct = default)
        {
            try
            {
                await weeklyGoalsClient.ClaimWeeklyGoalAsync(weeklyGoalId, ct);
                // Invalidation is not awaited, so the caller gets true before the cache is cleared
                // and CacheInvalidated fires.
                InvalidateCache(ct).AsyncCall();
                return true;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Unable to claim weekly goal: {Cause}", e.Message);
                // false is returned for any exception from the claim call, cancellation included.
                return false;
            }
        }

        public async Task<bool> ClaimReward(CancellationToken ct = default)
        {
            return await ClaimWeeklyGoal(FullCompletionRewardId, ct);
        }

        public Task DataInit(CancellationToken ct)
        {
            var weeklyGoals = GetWeeklyGoals();
            // Covers both a null and an empty list; the fetch is not awaited, and the method
            // returns a completed task straight away.
            if (weeklyGoals.IsNullOrEmpty())
            {
                //Operation only to refetch cache from backedn since there is possible for cache to be stale or newer data is available on backend side
                cache.GetAsync("weekly_goals_cache_item", ct).AsyncCall();
            }

            return Task.FromResult(true);
        }

        private async Task InvalidateCache(CancellationToken ct = default)
        {
            // The clear finishes before the event is raised, so listeners run only after the cache
            // is empty.
            await cache.InvalidateAllAsync(ct);
            CacheInvalidated?.Invoke();
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // Uploads in any state other than Success leave the cache untouched.
            if(message.State != ActivityUploadState.Success)
                return;
            
            InvalidateCache().AsyncCall();
        }

        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message)
        {
            // Any remote settings change clears the cache, whichever setting changed.
            InvalidateCache().AsyncCall();
        }
    }
}
