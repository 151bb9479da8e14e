/*
 * Declares the internal resolver contract for cache items: asynchronous queries and manipulations
 * take request objects, while Count, Contains and GetInstantly answer synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Cache
{
    internal interface ICacheItemSyncResolver<K, T> where K : ISydenorCacheKey
    {
        Task<ISydenorCacheItem<K, T>> QueryAsync(CacheItemQuery<K> query, CancellationToken ct = default);

        Task ManipulateCacheAsync(CacheManipulation<K> manipulation, CancellationToken ct = default);

        int Count { get; }

        bool Contains(K id);

        ISydenorCacheItem<K, T> GetInstantly(K id);
    }
}
