/*
 * Gives access to the current user's statistics through a cache that is built for one Firebase
 * user. Entries stay valid for one hour and are invalidated at startup; a
 * UserStatisticsCacheItemProvider fills the cache from the user API. A successful activity upload
 * invalidates the cache, so the next request fetches fresh numbers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using ArApp.Bff.Client;
using ArApp.Bff.Model.Response.UserStatistics;

using NLog;

using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Common;
using Sydenor.Backend.User.Statistics.Cache;
using Sydenor.Backend.Utils.DateTimeHelper;

using PeldaRia.Logging;

namespace Sydenor.Backend.User.Statistics
{
    public class UserStatisticsManager : EventAggregatorSubscriber, Caliburn.Micro.IHandle<ActivityUploadStatusMessage>
    {
        private const string CacheName = "user_statistics";
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly ISydenorCache<UserStatisticsContractData> cache;

        /// <summary>
        /// One hour is passed to the builder as the default validity time for each item.
        /// </summary>
        private static readonly TimeSpan CacheValidity = TimeSpan.FromHours(1);

        public UserStatisticsManager(IBffUserClient userClient, ISydenorCacheBuilderFactory cacheBuilderFactory,
            ICurrentDateTimeProvider dateTimeProvider, string firebaseUid)
        {
            if (cacheBuilderFactory == null)
            {
                throw new ArgumentNullException(nameof(cacheBuilderFactory));
            }

            if (dateTimeProvider == null)
            {
                throw new ArgumentNullException(nameof(dateTimeProvider));
            }

            // An empty uid is rejected here as well, with the same exception type as a null one.
            if (string.IsNullOrEmpty(firebaseUid))
            {
                throw new ArgumentNullException(nameof(firebaseUid));
            }

            // userClient is not checked here; the provider's constructor throws if it is null when
            // the builder invokes this lambda.
            cache = cacheBuilderFactory.GetStringCacheBuilder<UserStatisticsContractData>(CacheName,
                    setup => new UserStatisticsCacheItemProvider(setup, userClient, dateTimeProvider))
                .WithFirebaseUid(firebaseUid)
                .WithDefaultItemTimeValidity(CacheValidity)
                .WithInvalidateDataOnStartUp()
                .Build();
        }

        public async Task<UserStatisticsContractData> GetUserStatisticsAsync(CancellationToken ct = default)
        {
            try
            {
                var stats = await cache.GetAsync(UserStatisticsCacheItemProvider.UserStatisticsCacheItemId, ct);
                // Counts as calculated when the Distance entry for the last 7 days, the last 30
                // days or lifetime has a value above 0. If all three are zero or missing, the
                // cache is cleared and null is returned, so the next call goes back to the API.
                if (stats.CheckStatisticsCalculated())
                {
                    return stats;
                }

                await cache.InvalidateAllAsync();
                return null;
            }
            catch (Exception e)
            {
                // Any failure, cancellation included, is logged and turned into a null result
                // instead of being thrown to the caller.
                Log.Warn(e, "Failed to get user statistics");
                return null;
            }
        }

        void Caliburn.Micro.IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // Messages without a local activity id are ignored.
            if (message == null || message.ActivityLocalId == Guid.Empty)
            {
                return;
            }

            if (message.State == ActivityUploadState.Success)
            {
                // The invalidation is started without being awaited, so Handle returns before the
                // cache is cleared.
                cache.InvalidateAllAsync();
            }
        }
    }
}
