using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Typed-key counterpart of the string cache with the same rules; the key type must implement
    /// ISydenorCacheKey for equality and serialization.
    /// </summary>
    public interface ISydenorCache<K, T> where K : ISydenorCacheKey
    {
        /// <summary>
        /// Returns cached data or downloads new and add to cache if item is not contained.
        /// If cached item is found, gets asynchronously updated. Cached item is returned no matter if is valid or not.
        /// </summary>
        /// <param name="id">Id of the item.</param>
        /// <param name="ct">Process cancellation token.</param>
        /// <returns>Returns cached item or newly downloaded and stored.</returns>
        Task<T> GetAsync(K id, CancellationToken ct = default);

        /// <summary>
        /// The method returns the stored item in the cache or downloads new instance from the server if not contained in the cache and stores it to the cache.
        /// </summary>
        /// <param name="id">Identifier of the cached data.</param>
        /// <returns>Cached data.</returns>
        T Get(K id);

        /// <summary>
        /// Deprecated use only for migration purposes to <see cref="BaseCacheItemProvider{K,T}"/>.
        /// </summary>
        /// <param name="id">Identifier of the cached data.</param>
        /// <returns>Cached data.</returns>
        ISydenorCacheItem<K, T> GetCacheItem(K id);

        /// <summary>
        /// Returns cached data or downloads new and add to cache if item is not contained.
        /// If cached item is found, gets asynchronously updated and returns result from the server.
        /// </summary>
        /// <param name="id">Id of the item.</param>
        /// <param name="ct">Process cancellation token.</param>
        /// <returns>Returns cached item or newly downloaded and stored.</returns>
        Task<T> GetForceRefreshAsync(K id, CancellationToken ct = default);

        /// <summary>
        /// Begins cache item deletion. It yields until the cache item is deleted.
        /// You must await this method to wait until delete is processed.
        /// </summary>
        /// <param name="id">Id of the item.</param>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Awaiting this method asynchronously yields until the item is deleted.</returns>
        Task DeleteItemAsync(K id, CancellationToken ct = default);

        /// <summary>
        /// Clean items that have been unused since at least the passed in tolerance amount of time.
        /// If there is more than one timing declaration in App.config or routevy-cache.json configuration files.
        /// The one that has the most restrictive rules will be applied. See <see cref="SydenorCacheSetup.UnusedTolerance"/>.
        /// </summary>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Awaiting this method asynchronously cleans unused cached items.</returns>
        Task CleanUnusedItemsAsync(CancellationToken ct = default);

        /// <summary>
        /// Cleans introduced quote is exceeded. Apply proper preferences in config and main setting instance.
        /// </summary>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Awaiting this method asynchronously cleans cache to MAX size specified in settings or config files. See <see cref="SydenorCacheSetup.MaxSizeInBytes"/>.</returns>
        Task CleanOversizeItemsAsync(CancellationToken ct = default);

        /// <summary>
        /// Cleans both unused and oversized items. Oversize cleaning is prioritized.
        /// Apply proper preferences in config and main setting instance.
        /// </summary>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Awaiting this method asynchronously cleans both oversize and both cache.</returns>
        Task CleanUpAsync(CancellationToken ct = default);

        /// <summary>
        /// Deletes all cache items in the cache.
        /// </summary>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Awaiting this method asynchronously deletes all cache items.</returns>
        Task DeleteAllAsync(CancellationToken ct = default);

        /// <summary>
        /// Invalidates all cache items forcing next data downloads independent upon caching rules.
        /// </summary>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Awaiting this method asynchronously invalidates all cache items.</returns>
        Task InvalidateAllAsync(CancellationToken ct = default);

        /// <summary>
        /// Invalidates data managed by the cache for the specified combination of cache key.
        /// </summary>
        /// <param name="id">Id of the cache item to be invalidated.</param>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Awaiting this method asynchronously invalidates all cache item.</returns>
        Task InvalidateAsync(K id, CancellationToken ct = default);

        /// <summary>
        /// Checks quickly without doing async operation if cache item exist without loading the actual cached data.
        /// </summary>
        /// <param name="id">Id of the cached item.</param>
        /// <returns>True if item exist, otherwise false.</returns>
        bool Exist(K id);

        /// <summary>
        /// Adds item id filepath key and data to cache. If item already exist it overrides the existing one.
        /// </summary>
        /// <param name="id">Id of the data in form or unique database file path key. </param>
        /// <param name="data">Data to be saved.</param>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Stored data.</returns>
        Task<T> AddOrUpdateAsync(K id, T data, CancellationToken ct = default);

        /// <summary>
        /// Adds new item id filepath key and data to cache. If item already exist it overrides the existing one.
        /// </summary>
        /// <param name="id">Id of the data in form or unique database file path key. </param>
        /// <param name="updateFnc">Data update function></param>
        /// <param name="ct">Token for aborting processing.</param>
        /// <returns>Stored data.</returns>
        Task<T> AddOrUpdateAsync(K id, Func<T, Task<T>> updateFnc, CancellationToken ct = default);
    }
}
