/*
 * Fetches and timestamps featured tile lists for a string-keyed cache that does not persist its
 * items. The key decides which BFF swimlane call is made. Only the two constant keys are accepted,
 * and any other key throws. ResolveAsync fetches and then wraps the result through Add. Refresh
 * fetches again and builds a new item from the old one. Add, Update and Refresh all stamp the
 * current time from the injected provider and the validity time read from the cache setup at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.FeaturedContent.Cache
{
    public class FeaturedTilesCacheItemProvider : BaseCacheItemNotPersistedItemProvider<SydenorCacheStringKey, List<FeaturedTilesContractData>>
    {
        /// <summary>
        /// The manager requests these exact literal strings, so the two must stay in step or
        /// ResolveInternal throws.
        /// </summary>
        public const string HomeFeaturedTilesCacheItem = "home_featured_tiles_cache_item";
        public const string WorkoutsFeaturedTilesCacheItem = "workouts_featured_tiles_cache_item";
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        /// <summary>
        /// Read once from the setup, so each item this provider builds gets the same validity.
        /// </summary>
        private readonly TimeSpan defaultItemValidity;
        private readonly IBffFeaturedClient featuredClient;

        public FeaturedTilesCacheItemProvider(IBffFeaturedClient featuredClient, ICurrentDateTimeProvider currentDateTimeProvider,
            SydenorCacheSetup setup) : base(setup)
        {
            this.featuredClient = featuredClient;
            this.currentDateTimeProvider = currentDateTimeProvider;
            defaultItemValidity = setup.DefaultItemValidityTime;
        }

        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>>> ResolveAsync(SydenorCacheStringKey id,
            CancellationToken ct)
        {
            // If the key is unknown or the client call fails, the exception propagates before Add,
            // so no item is created.
            var response = await ResolveInternal(id.Key, ct);
            return Add(id, response);
        }

        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>>> Refresh(
            ISydenorCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>> item, CancellationToken ct)
        {
            var response = await ResolveInternal(item.Id.Key, ct);
            // One clock read is used for both stamps, so LastUpdated equals LastUsed on the
            // refreshed item.
            var timeNow = currentDateTimeProvider.GetNow();
            return new BasicCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>>(item, response)
            {
                LastUpdated = timeNow,
                LastUsed = timeNow,
                ValidityTime = defaultItemValidity,
            };
        }

        public override ISydenorCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>> Update(List<FeaturedTilesContractData> newValue,
            ISydenorCacheItem<SydenorCacheStringKey> oldCacheItem)
        {
            var timeNow = currentDateTimeProvider.GetNow();
            // Like Refresh, but the new value is supplied by the caller, so no fetch happens.
            return new BasicCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>>(oldCacheItem, newValue)
            {
                LastUpdated = timeNow, LastUsed = timeNow, ValidityTime = defaultItemValidity
            };
        }

        public override ISydenorCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>> Add(SydenorCacheStringKey id,
            List<FeaturedTilesContractData> newValue,
            ApiOperationResponseMetadata apiMetadata = null)
        {
            // A new item starts with CreatedAt, LastUpdated and LastUsed all set to the same
            // instant.
            var time = currentDateTimeProvider.GetNow();
            return new BasicCacheItem<SydenorCacheStringKey, List<FeaturedTilesContractData>>(
                new SydenorCacheItemSettings<SydenorCacheStringKey>
                {
                    Id = id, CreatedAt = time, LastUpdated = time, LastUsed = time, ValidityTime = defaultItemValidity
                }, newValue);
        }

        private async Task<List<FeaturedTilesContractData>> ResolveInternal(string itemId, CancellationToken ct)
        {
            // C# string switches compare ordinally and case-sensitively, so
            // "Home_featured_tiles_cache_item" would fall through to default.
            switch (itemId)
            {
                case HomeFeaturedTilesCacheItem:
                    return await featuredClient.GetHomeFeaturedSwimlaneAsync(ct);
                case WorkoutsFeaturedTilesCacheItem:
                    return await featuredClient.GetWorkoutsFeaturedSwimlaneAsync(ct);
                default:
                    throw new ArgumentOutOfRangeException(nameof(itemId), itemId, "Unknown featured tile item id.");
            }
        }
    }
}
