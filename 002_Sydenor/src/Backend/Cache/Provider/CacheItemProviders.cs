/*
 * Turns keys into cache items for the cache to hold. The base class only keeps the setup. The
 * in-memory branch fetches values through ResolveInternal and stamps them with the setup's default
 * times, and it loads and deletes nothing. The file branch keeps an ItemDao for values held in
 * storage. The cache calls ResolveAsync on a miss, Refresh on a stale item, Add or Update on a
 * direct write, Load for each stored list entry at start and Delete on removal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Cache.Provider
{
    /// <summary>
    /// Fetches, stores and rebuilds the items of one cache.
    /// </summary>
    public abstract class BaseCacheItemProvider<K, T> : ISydenorCacheItemProvider<K, T> where K : ISydenorCacheKey
    {
        protected SydenorCacheSetup CacheSetup { get; }

        protected BaseCacheItemProvider(SydenorCacheSetup setup)
        {
            CacheSetup = setup ?? throw new ArgumentNullException(nameof(setup));
        }

        public abstract Task<ISydenorCacheItem<K, T>> ResolveAsync(K id, CancellationToken ct);
        public abstract Task<ISydenorCacheItem<K, T>> Refresh(ISydenorCacheItem<K, T> item, CancellationToken ct);
        public abstract ISydenorCacheItem<K, T> Load(ISydenorCacheItem<K> itemDef);
        public abstract void Delete(ISydenorCacheItem<K> item);
        public abstract ISydenorCacheItem<K, T> Update(T newValue, ISydenorCacheItem<K> oldCacheItem);
        public abstract ISydenorCacheItem<K, T> Add(K id, T newValue, ApiOperationResponseMetadata apiMetadata = null);
    }

    /// <summary>
    /// Items that live in memory only, so nothing is loaded back after a restart.
    /// </summary>
    public abstract class BaseCacheItemNotPersistedItemProvider<K, T> : BaseCacheItemProvider<K, T> where K : ISydenorCacheKey
    {
        protected BaseCacheItemNotPersistedItemProvider(SydenorCacheSetup setup) : base(setup)
        {
        }

        /// <summary>
        /// Returning null makes the cache skip every entry of a stored item list, so a persisting
        /// cache with this provider starts empty.
        /// </summary>
        public override ISydenorCacheItem<K, T> Load(ISydenorCacheItem<K> itemDef) => null;

        /// <summary>
        /// The value lives only in the item object, so once the cache drops the item there is
        /// nothing else to remove.
        /// </summary>
        public override void Delete(ISydenorCacheItem<K> item)
        {
        }
    }

    /// <summary>
    /// In-memory items whose value comes from ResolveInternal.
    /// </summary>
    public abstract class SimpleInMemoryCacheItemProvider<K, T> : BaseCacheItemNotPersistedItemProvider<K, T> where K : ISydenorCacheKey
    {
        protected ICurrentDateTimeProvider DateTimeProvider { get; }

        protected SimpleInMemoryCacheItemProvider(ICurrentDateTimeProvider dateTimeProvider, SydenorCacheSetup setup) : base(setup)
        {
            DateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));
        }

        protected abstract Task<T> ResolveInternal(K id, CancellationToken ct);

        public override async Task<ISydenorCacheItem<K, T>> ResolveAsync(K id, CancellationToken ct) =>
            Add(id, await ResolveInternal(id, ct).ConfigureAwait(false));

        /// <summary>
        /// Fetches with the item's Id and passes the result through Update, so the refreshed item
        /// keeps its Id, creation time, life and validity times, size and ETag.
        /// </summary>
        public override async Task<ISydenorCacheItem<K, T>> Refresh(ISydenorCacheItem<K, T> item, CancellationToken ct) =>
            Update(await ResolveInternal(item.Id, ct).ConfigureAwait(false), item);

        public override ISydenorCacheItem<K, T> Update(T newValue, ISydenorCacheItem<K> oldCacheItem)
        {
            var now = (DateTimeOffset)DateTimeProvider.GetNow();
            // Stamping LastUpdated with now and clearing IsInvalidated is what makes the cache
            // treat the item as fresh for another ValidityTime.
            return new BasicCacheItem<K, T>(oldCacheItem, newValue) { LastUpdated = now, LastUsed = now, IsInvalidated = false };
        }

        public override ISydenorCacheItem<K, T> Add(K id, T newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = (DateTimeOffset)DateTimeProvider.GetNow();
            // Life and validity times come from the setup; without metadata the size is 0, so such
            // items add nothing to the total that the size clean-up compares with its limit.
            return new BasicCacheItem<K, T>(new SydenorCacheItemSettings<K>
            {
                Id = id,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime,
                Size = apiMetadata?.ContentSize ?? 0,
                ETag = apiMetadata?.ETag
            }, newValue);
        }
    }

    /// <summary>
    /// Items whose values are kept in files by ItemDao.
    /// </summary>
    public abstract class BaseFileStorageCacheItemProvider<K, T> : BaseCacheItemProvider<K, T> where K : ISydenorCacheKey
    {
        protected ICachedItemDao<T> ItemDao { get; }

        protected BaseFileStorageCacheItemProvider(SydenorCacheSetup setup, ICachedItemDao<T> itemDao = null) : base(setup)
        {
            // Without a given DAO, one is created from the same setup with no parse function, so
            // values use the default JSON or raw string handling, and storage comes from the
            // Caliburn.Micro IoC lookup.
            ItemDao = itemDao ?? CustomCacheItemDao<T>.Create(setup, null);
        }

        /// <summary>
        /// A response is newer than the stored item unless both carry the same ETag.
        /// </summary>
        protected static bool IsNewer(ApiOperationResponseMetadata metadata, ISydenorCacheItem<K> item)
        {
            // Returns false only when both ETags are present and equal: a response with "abc"
            // against an item with "abc" gives false, while a missing ETag on either side gives
            // true.
            return metadata?.ETag == null || item?.ETag == null || metadata.ETag != item.ETag;
        }
    }
}
