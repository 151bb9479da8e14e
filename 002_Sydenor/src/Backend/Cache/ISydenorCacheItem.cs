/*
 * Describes cache entries in three layers: untyped bookkeeping such as timestamps, size, ETag and
 * an invalidation flag, then an item with a key, then an item whose value can be read. Providers
 * resolve, refresh, load, add, update and delete the typed items.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheItem
    {
        string SerializationKeyData { get; }

        string LocalStoreId { get; }

        DateTimeOffset CreatedAt { get; }

        DateTimeOffset LastUpdated { get; set; }

        long Size { get; set; }

        DateTimeOffset LastUsed { get; set; }

        TimeSpan LifeTime { get; }

        TimeSpan ValidityTime { get; }

        string ETag { get; set; }

        bool IsInvalidated { get; set; }
    }

    public interface ISydenorCacheItemProvider<K, T> where K : ISydenorCacheKey
    {
        Task<ISydenorCacheItem<K, T>> ResolveAsync(K id, System.Threading.CancellationToken ct);

        Task<ISydenorCacheItem<K, T>> Refresh(ISydenorCacheItem<K, T> item, System.Threading.CancellationToken ct);

        /// <summary>
        /// Takes a keyed definition without a value and returns a readable typed item.
        /// </summary>
        ISydenorCacheItem<K, T> Load(ISydenorCacheItem<K> itemDef);

        void Delete(ISydenorCacheItem<K> item);

        ISydenorCacheItem<K, T> Update(T newValue, ISydenorCacheItem<K> oldCacheItem);

        ISydenorCacheItem<K, T> Add(K id, T newValue, ApiOperationResponseMetadata apiMetadata = null);
    }

    public interface ISydenorCacheItem<out K> : ISydenorCacheItem where K : ISydenorCacheKey
    {
        K Id { get; }
    }

    /// <summary>
    /// Covariant parameters let an item with a derived key or value type stand in where a base type
    /// is expected.
    /// </summary>
    public interface ISydenorCacheItem<out K, out T> : ISydenorCacheItem<K> where K : ISydenorCacheKey
    {
        T Get();
    }
}
