/*
 * Supplies the cached coin balance as an int cache item, fetched from the wallet balance endpoint
 * through the service request queue. ResolveAsync creates the first item, storing 0 when the
 * response is null. Refresh fetches again and builds a replacement item, raising BalanceChanged
 * only when the amount differs from the cached one. Update stores a locally known value without
 * any request. Timestamps come from the injected time provider, and size and ETag come from the
 * response metadata when it is present.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Coins.Api;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Logging;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Coins
{
    public class CoinsBalanceCacheItemProvider : BaseCacheItemNotPersistedItemProvider<SydenorCacheStringKey, int>
    {
        /// <summary>
        /// Raised only from Refresh, never from ResolveAsync or Update.
        /// </summary>
        public event EventHandler<CoinsBalanceChangedEventArgs> BalanceChanged;

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private readonly HttpRequestManager requestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public CoinsBalanceCacheItemProvider(HttpRequestManager requestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            this.requestManager = requestManager;
            this.currentDateTimeProvider = currentDateTimeProvider;
        }

        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, int>> ResolveAsync(SydenorCacheStringKey id, CancellationToken ct)
        {
            var apiOperation = new GetBalanceApiGatewayOperation();
            var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);
            Log.Debug("Wallet balance was loaded: {Balance}", result?.Amount);
            // A null result is cached as a balance of 0, with size 0 and no ETag if metadata is
            // also missing.
            return Add(id, result?.Amount ?? 0, apiOperation.ResponseMetadata);
        }
        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, int>> Refresh(ISydenorCacheItem<SydenorCacheStringKey, int> item, CancellationToken ct)
        {
            var apiOperation = new GetBalanceApiGatewayOperation();
            var result = await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);
            
            var currentTime = (DateTimeOffset)currentDateTimeProvider.GetNow();
            var metadata = apiOperation.ResponseMetadata;

            // Unlike ResolveAsync, a null result here throws instead of becoming 0.
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result), "Wallet balance is null");
            }
            
            // For example, a cached 120 and a server amount of 95 raise the event with 95. Equal
            // amounts raise nothing. The event fires before the new item is returned.
            if(item.Get() != result.Amount)
            {
                OnBalanceChanged(result.Amount);
            }

            Log.Debug("Wallet balance was refreshed: {Balance}", result.Amount);
            // The replacement is built from the old item with the new amount. ETag and size fall
            // back to the old item's values when the response carries no metadata.
            var newItem = new BasicCacheItem<SydenorCacheStringKey, int>(item, result.Amount)
            {
                LastUpdated = currentTime,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = currentTime,
                Size = metadata?.ContentSize ?? item.Size
            };

            return newItem;
        }
        
        /// <summary>
        /// No request is sent and no BalanceChanged event is raised, even when newValue differs
        /// from the old value.
        /// </summary>
        public override ISydenorCacheItem<SydenorCacheStringKey, int> Update(int newValue, ISydenorCacheItem<SydenorCacheStringKey> oldCacheItem)
        {
            var currentTime = (DateTimeOffset)currentDateTimeProvider.GetNow();
            return new BasicCacheItem<SydenorCacheStringKey, int>(oldCacheItem, newValue)
            {
                LastUpdated = currentTime,
                LastUsed = currentTime
            };
        }

        /// <summary>
        /// Lifetime and validity come from the cache setup defaults. All three timestamps share one
        /// reading of the clock.
        /// </summary>
        public override ISydenorCacheItem<SydenorCacheStringKey, int> Add(SydenorCacheStringKey id, int newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var currentTime = (DateTimeOffset)currentDateTimeProvider.GetNow();
            return new BasicCacheItem<SydenorCacheStringKey, int>(new SydenorCacheItemSettings<SydenorCacheStringKey>
            {
                Id = id,
                CreatedAt = currentTime,
                LastUpdated = currentTime,
                LastUsed = currentTime,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiMetadata?.ContentSize ?? 0,
                ETag = apiMetadata?.ETag
            }, newValue);
        }
        
        private void OnBalanceChanged(int newValue)
        {
            BalanceChanged?.Invoke(this, new CoinsBalanceChangedEventArgs(newValue));
        }
    }
}
