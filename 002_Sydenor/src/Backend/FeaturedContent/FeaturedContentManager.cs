/*
 * Serves the home and workouts featured tiles from an in-memory cache filled through
 * FeaturedTilesCacheItemProvider. Each getter either reads the cache or forces a refresh, then
 * converts the raw contract list into FeaturedContentData while skipping null entries. A
 * language-change message triggers invalidation of every cached tile list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.FeaturedContent.Cache;
using Sydenor.Backend.FeaturedContent.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Translation;

namespace Sydenor.Backend.FeaturedContent
{
    public class FeaturedContentManager : EventAggregatorSubscriber, IFeaturedContentManager, Caliburn.Micro.IHandle<SelectedLanguageChangedMessage>
    {
        private const string FeaturedTilesCache = "featured_tiles_cache";
        /// <summary>
        /// Items stay valid for 10 seconds when AlwaysRefreshFromApi is set, otherwise for 3
        /// minutes. The static initializer evaluates this once per process.
        /// </summary>
        private static readonly TimeSpan FeaturedTilesCacheSetupValidityTime = AppConfig.AlwaysRefreshFromApi
            ? TimeSpan.FromSeconds(10)
            : TimeSpan.FromMinutes(3);
        private readonly ISydenorCache<List<ArApp.Bff.Model.Response.FeaturedTilesContractData>> featuredTileCache;

        public FeaturedContentManager(
            IBffFeaturedClient client,
            ICurrentDateTimeProvider currentDateTimeProvider,
            ISydenorCacheBuilderFactory cacheBuilderFactory) : base(null, true)
        {
            // The cache has no size limit and is not persisted. Its items come from the provider,
            // which receives this cache's setup.
            featuredTileCache = cacheBuilderFactory
                .GetStringCacheBuilder<List<ArApp.Bff.Model.Response.FeaturedTilesContractData>>(
                    FeaturedTilesCache,
                    setup => new FeaturedTilesCacheItemProvider(client, currentDateTimeProvider, setup))
                .WithDefaultItemTimeValidity(FeaturedTilesCacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();
        }

        public async Task<List<FeaturedContentData>> GetHomeFeaturedTiles(bool force = false, CancellationToken ct = default)
        {
            // The key must equal the provider's HomeFeaturedTilesCacheItem constant, or resolving
            // throws. With force, the cached value is bypassed.
            var response = force
                ? await featuredTileCache.GetForceRefreshAsync("home_featured_tiles_cache_item", ct)
                : await featuredTileCache.GetAsync("home_featured_tiles_cache_item", ct);
            // A null response yields an empty list. Nulls are filtered first because
            // FeaturedContentData throws on null; for example, [a, null, b] gives two items.
            return response?.Where(x => x != null).Select(x => new FeaturedContentData(x)).ToList() ?? new List<FeaturedContentData>();
        }

        public async Task<List<FeaturedContentData>> GetWorkoutsFeaturedTiles(bool force = false, CancellationToken ct = default)
        {
            var response = force
                ? await featuredTileCache.GetForceRefreshAsync("workouts_featured_tiles_cache_item", ct)
                : await featuredTileCache.GetAsync("workouts_featured_tiles_cache_item", ct);
            return response?.Where(x => x != null).Select(x => new FeaturedContentData(x)).ToList() ?? new List<FeaturedContentData>();
        }

        void Caliburn.Micro.IHandle<SelectedLanguageChangedMessage>.Handle(SelectedLanguageChangedMessage message)
        {
            // The returned task is not awaited, so the handler returns before invalidation
            // completes.
            featuredTileCache.InvalidateAllAsync();
        }
    }
}
