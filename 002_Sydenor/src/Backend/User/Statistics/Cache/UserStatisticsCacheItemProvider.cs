/*
 * Supplies the user statistics cache. It fetches the statistics from the user API, writes them to
 * file storage through ItemDao, and builds cache items that record timestamps, ETag and size. Only
 * the key UserStatisticsCacheItemId is supported. A cold request goes through ResolveAsync, which
 * fetches from the API and then calls Add; Load rebuilds an item from storage; Refresh fetches
 * again from the API and keeps the item's existing settings as its base.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using ArApp.Bff.Client;
using ArApp.Bff.Model.Response.UserStatistics;

using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.User.Statistics.Cache
{
    public class UserStatisticsCacheItemProvider : BaseFileStorageCacheItemProvider<SydenorCacheStringKey,
        UserStatisticsContractData>
    {
        /// <summary>
        /// This is the only key that Load and ResolveAsync accept; any other key makes Load return
        /// null and ResolveAsync throw.
        /// </summary>
        public const string UserStatisticsCacheItemId = "user_statistics_cache_item";

        private readonly IBffUserClient userClient;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        public UserStatisticsCacheItemProvider(SydenorCacheSetup setup, IBffUserClient userClient,
            ICurrentDateTimeProvider
                currentDateTimeProvider) : base(setup)
        {
            this.userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            this.currentDateTimeProvider =
                currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
        }

        public override ISydenorCacheItem<SydenorCacheStringKey, UserStatisticsContractData> Add(
            SydenorCacheStringKey id,
            UserStatisticsContractData newValue,
            ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // The data is written to storage before the item is built, so a later Load can find
            // it.
            ItemDao.SaveOrUpdate(id, newValue);
            var settings = new SydenorCacheItemSettings<SydenorCacheStringKey>
            {
                Id = new SydenorCacheStringKey(UserStatisticsCacheItemId),
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiMetadata?.ContentSize ?? 0,
                ETag = apiMetadata?.ETag
            };

            return new UserStatisticsCacheItem(settings, newValue);
        }

        public override void Delete(ISydenorCacheItem<SydenorCacheStringKey> item) => ItemDao.Delete(item.Id);

        public override ISydenorCacheItem<SydenorCacheStringKey, UserStatisticsContractData> Load(
            ISydenorCacheItem<SydenorCacheStringKey> itemDef)
        {
            // Returns null for a null definition, a key without a value, any other key, or a key
            // with no stored file.
            if (itemDef is not { Id.HasValue: true } ||
                itemDef.Id.Key != UserStatisticsCacheItemId ||
                !ItemDao.Exists(itemDef.Id))
            {
                return null;
            }

            var statistics = ItemDao.Get(itemDef.Id);

            return new UserStatisticsCacheItem(itemDef, statistics);
        }

        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, UserStatisticsContractData>> Refresh(
            ISydenorCacheItem<SydenorCacheStringKey, UserStatisticsContractData>
                item,
            CancellationToken ct)
        {
            var (statistics, metadata) =
                await GetUserStatisticsFromApiAsync(ct)
                    .ConfigureAwait(false);

            var now = currentDateTimeProvider.GetNow();
            // Storage is rewritten only when IsNewer reports the fetched data as newer. The
            // returned item carries the fetched statistics either way.
            if (IsNewer(metadata, item))
            {
                ItemDao.SaveOrUpdate(item.Id, statistics);
            }

            var refreshedItem = new UserStatisticsCacheItem(item, statistics)
            {
                LastUpdated = (DateTimeOffset)now,
                ETag = metadata?.ETag ?? item.ETag,
                LastUsed = (DateTimeOffset)now,
                Size = metadata?.ContentSize ?? item.Size
            };
            return refreshedItem;
        }

        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, UserStatisticsContractData>> ResolveAsync(
            SydenorCacheStringKey id,
            CancellationToken ct)
        {
            // A null id makes the null-conditional check yield null, which is not true, so it
            // throws just as an unsupported key does.
            if (id?.HasValue != true || id.Key != UserStatisticsCacheItemId)
            {
                throw new ArgumentException($"Id: {id} is not supported");
            }

            var (statistics, metadata) =
                await GetUserStatisticsFromApiAsync(ct)
                    .ConfigureAwait(false);

            return Add(id, statistics, metadata);
        }

        public override ISydenorCacheItem<SydenorCacheStringKey, UserStatisticsContractData> Update(
            UserStatisticsContractData newValue,
            ISydenorCacheItem<SydenorCacheStringKey> oldCacheItem)
        {
            var now = (DateTimeOffset)currentDateTimeProvider.GetNow();
            // Only LastUpdated and LastUsed are set here; the other item settings come from the
            // old-item constructor.
            ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);
            var updatedItem = new UserStatisticsCacheItem(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };

            return updatedItem;
        }

        private async Task<(UserStatisticsContractData, ApiOperationResponseMetadata)> GetUserStatisticsFromApiAsync(
            CancellationToken
                ct)
        {
            var response = await userClient.GetUserStatisticsAsync(ct);
            // The API response metadata is converted into the cache's metadata type so that Add
            // and Refresh can read the ETag and content size from it.
            return (response.Data, response.ResponseMetadata.FromBffMetadata());
        }
    }
}
