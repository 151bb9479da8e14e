/*
 * Caches route geometry and video points as files. The data is downloaded from the URL carried in
 * the cache key and written through a DAO that reads saved files back with
 * RouteDataFactory.ParseRouteGeometry, the same parser used on the network response. ResolveAsync
 * and Refresh download; Add, Update and Refresh write to storage and stamp the item with the
 * current time; Load only reads what is already stored. LifeTime and ValidityTime come from the
 * cache setup defaults.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Route.Cache
{
    public class RouteGeometryCacheItemProvider : BaseFileStorageCacheItemProvider<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>
    {
        private readonly IHttpRequestManager httpRequestManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public RouteGeometryCacheItemProvider(
            IHttpRequestManager httpRequestManager,
            ICurrentDateTimeProvider currentDateTimeProvider,
            SydenorCacheSetup setup) : base(setup, CustomCacheItemDao<RouteGeometryVideoPointsData>.Create(setup, RouteDataFactory.ParseRouteGeometry))
        {
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
            this.httpRequestManager = httpRequestManager ?? throw new ArgumentNullException(nameof(httpRequestManager));
        }

        public override async Task<ISydenorCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>> ResolveAsync(RouteGeometryVideoPointsCacheKey id, CancellationToken ct)
        {
            // A null key or one without a value is rejected before any download starts.
            if (!(id?.HasValue ?? false))
            {
                throw new ArgumentOutOfRangeException($"Id: {id} is not supported");
            }

            var data = await ResolveInternal(id, ct);
            return Add(id, data);
        }

        public override async Task<ISydenorCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>> Refresh(ISydenorCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData> item, CancellationToken ct)
        {
            var data = await ResolveInternal(item.Id, ct);
            // The time is taken once, so LastUpdated and LastUsed hold the same value.
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            ItemDao.SaveOrUpdate(item.Id, data);

            // The returned item is built from the existing one, with its timestamps and validity
            // reset after the new data has been saved.
            return new BasicCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>(item, data)
            {
                LastUpdated = now,
                LastUsed = now,
                ValidityTime = CacheSetup.DefaultItemValidityTime
            };
        }

        public override ISydenorCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData> Load(ISydenorCacheItem<RouteGeometryVideoPointsCacheKey> itemDef)
        {
            // Null is returned when the definition is missing, has no value, or has no stored
            // file. Loading does not change any timestamps.
            if (itemDef == null || !itemDef.Id.HasValue || !ItemDao.Exists(itemDef.Id))
            {
                return null;
            }

            return new BasicCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>(
                    itemDef,
                    ItemDao.Get(itemDef.Id));
        }

        public override ISydenorCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData> Update(RouteGeometryVideoPointsData newValue, ISydenorCacheItem<RouteGeometryVideoPointsCacheKey> oldCacheItem)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);

            return new BasicCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now,
                ValidityTime = CacheSetup.DefaultItemValidityTime
            };
        }

        public override ISydenorCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData> Add(RouteGeometryVideoPointsCacheKey id, RouteGeometryVideoPointsData newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            ItemDao.SaveOrUpdate(id, newValue);

            // A brand-new item gets CreatedAt, LastUpdated and LastUsed all set to the same
            // moment.
            var settings = new SydenorCacheItemSettings<RouteGeometryVideoPointsCacheKey>
            {
                Id = id,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime
            };

            return new BasicCacheItem<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>(settings, newValue);
        }

        public override void Delete(ISydenorCacheItem<RouteGeometryVideoPointsCacheKey> item)
        {
            ItemDao.Delete(item.Id);
        }

        private async Task<RouteGeometryVideoPointsData> ResolveInternal(RouteGeometryVideoPointsCacheKey id, CancellationToken ct)
        {
            // The download goes to the URL held in the key, not to the route id, and is queued on
            // the service request queue.
            return await new GetRouteGeometryVideoPointsApiOperation(id.Url, ct).SendAsync(httpRequestManager, QueueId.ServiceRequests)
                    .ConfigureAwait(false);
        }
    }
}
