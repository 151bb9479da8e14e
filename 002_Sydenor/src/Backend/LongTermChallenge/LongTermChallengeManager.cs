/*
 * Loads the long-term challenge through a string-keyed cache with one entry, which the item
 * provider fills from the client. Reads check the feature flag first and return null when the
 * feature is off or loading fails. A completed activity triggers RefreshAsync, which empties the
 * cache and then publishes LongTermChallengeRefreshedMessage so listeners read the data again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Cache;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.LongTermChallenge
{
    /// <summary>
    /// Published after the cached challenge was dropped, so the next read fetches it again.
    /// </summary>
    public class LongTermChallengeRefreshedMessage
    {
    }

    /// <summary>
    /// Front for the long-term challenge client: the challenge is cached, and a completed activity
    /// (which may complete a stage) drops it and publishes LongTermChallengeRefreshedMessage.
    /// </summary>
    public class LongTermChallengeManager : IHandle<ActivityCompletedMessage>
    {
        private static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();

        private const string CacheName = "LongTermChallengeCache";
        private const string CacheKey = "long-term-challenge";
        private static readonly TimeSpan CacheValidity = TimeSpan.FromMinutes(15);

        private readonly IEventAggregator messenger;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly ISydenorCache<LongTermChallengeContractData> cache;

        public LongTermChallengeManager(
            IBffLongTermChallengeClient client,
            IEventAggregator messenger,
            ICurrentDateTimeProvider dateTimeProvider,
            ISydenorCacheBuilderFactory cacheBuilderFactory,
            IFeatureFlagManager featureFlagManager)
        {
            // The client is only handed on to the cache's item provider, so checking it here makes
            // a missing client fail at construction.
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            this.messenger = messenger;
            this.featureFlagManager = featureFlagManager;
            // Entries last 15 minutes and are kept in memory only, so the data is loaded again
            // after that time or on a new start.
            cache = cacheBuilderFactory.GetStringCacheBuilder(
                    CacheName, setup => new LongTermChallengeCacheItemProvider(client, dateTimeProvider, setup))
                .WithDefaultItemTimeValidity(CacheValidity)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();
            // Subscribing is what routes ActivityCompletedMessage to Handle; without a messenger
            // nothing triggers a refresh.
            messenger?.Subscribe(this);
        }

        /// <summary>
        /// Null when the feature is off or the load failed.
        /// </summary>
        public async Task<LongTermChallengeData> GetChallengeDataAsync(CancellationToken ct = default)
        {
            // An unknown flag defaults to false, so the feature stays off unless it is enabled.
            if (!featureFlagManager.GetBool(FeatureFlag.LongTermChallenge, false))
            {
                Log.Info("Long-term challenge feature is not enabled.");
                return null;
            }

            try
            {
                // Every read uses the same key, so there is only ever one cached challenge. A null
                // result stays null instead of being converted.
                var data = await cache.GetAsync(CacheKey, ct);
                return data?.ConvertToModel();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while loading long-term challenge data: {ErrorMessage}", exception.Message);
            }

            return null;
        }

        public async Task RefreshAsync(CancellationToken ct = default)
        {
            // The cache is emptied before the message is sent, so listeners that read again get
            // fresh data.
            await cache.InvalidateAllAsync(ct);
            messenger?.PublishOnBackgroundThread(new LongTermChallengeRefreshedMessage());
        }

        /// <summary>
        /// The refresh is started and not awaited, so Handle returns at once.
        /// </summary>
        void IHandle<ActivityCompletedMessage>.Handle(ActivityCompletedMessage message) => RefreshAsync().AsyncCall();
    }
}
