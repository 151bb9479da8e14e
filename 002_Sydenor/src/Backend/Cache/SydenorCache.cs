/*
 * Holds items in a dictionary under a lock and leaves fetching and value storage to the provider.
 * Reads go through GetCacheItem, and writes go through Store and Remove, which each rewrite the
 * persisted item list when the cache persists. Bulk operations work on a Snapshot copy, so items
 * can be removed while iterating and the lock is never held during provider calls.
 * SydenorStringCache exposes the same operations for plain string ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Items by key. An item is fetched by the provider on first use and fetched again when its
    /// validity time has passed or it was invalidated; if that fails, the old value is given.
    /// Clean-up drops items past their life time, unused too long, or beyond the size limit
    /// (least recently used first). A persisting cache keeps the item list in storage, so the
    /// provider can load the values back after a restart.
    /// </summary>
    public class SydenorCache<K, T> : ISydenorCache<K, T> where K : ISydenorCacheKey
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly SydenorCacheSetup setup;
        private readonly BaseCacheItemProvider<K, T> provider;
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        private readonly IStorageManager storage;
        /// <summary>
        /// Keyed by the key's Key text rather than by the key object, so two key objects with the
        /// same text find the same item.
        /// </summary>
        private readonly Dictionary<string, ISydenorCacheItem<K, T>> items = new Dictionary<string, ISydenorCacheItem<K, T>>();

        public SydenorCache(SydenorCacheSetup setup, BaseCacheItemProvider<K, T> provider, ICurrentDateTimeProvider dateTimeProvider, IStorageManager storage)
        {
            this.setup = setup;
            this.provider = provider;
            this.dateTimeProvider = dateTimeProvider;
            // Storage is dropped when the setup does not persist, which turns SavePersistedItems
            // and LoadPersistedItems into no-ops.
            this.storage = setup.Persisting ? storage : null;
            // Loading comes first so that start-up invalidation and clean-up also act on the items
            // restored from storage; both run synchronously and block the constructor until they
            // are done.
            LoadPersistedItems();
            if (setup.InvalidateDataOnStartUp)
                InvalidateAllAsync().Wait();
            if (setup.CleanUpOnStart)
                CleanUpAsync().Wait();
        }

        private DateTimeOffset Now => dateTimeProvider.GetNow();

        public async Task<T> GetAsync(K id, CancellationToken ct = default)
        {
            var item = GetCacheItem(id);
            // A miss has no fallback, so a failure of ResolveAsync reaches the caller.
            if (item == null)
                return Store(await provider.ResolveAsync(id, ct).ConfigureAwait(false)).Get();
            // Fresh means not invalidated and strictly inside the validity window: for an item
            // updated at 12:00 with 10 minutes of validity, a call at 12:09 returns the cached
            // value while a call at 12:10 refreshes.
            if (!item.IsInvalidated && item.LastUpdated + item.ValidityTime > Now)
            {
                // Touching LastUsed keeps the item from unused clean-up and moves it back in the
                // size clean-up order; the change is not written to the persisted list until the
                // next Store or Remove.
                item.LastUsed = Now;
                return item.Get();
            }

            try
            {
                return Store(await provider.Refresh(item, ct).ConfigureAwait(false)).Get();
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Cancellation is left out of the filter and propagates; any other refresh failure
                // keeps the stale item as it was, still invalidated or outdated, so the next call
                // tries again.
                Log.Warn(e, "Cache {Name}: refresh of {Key} failed, the old value is used: {Message}", setup.Name, id.Key, e.Message);
                item.LastUsed = Now;
                return item.Get();
            }
        }

        public T Get(K id)
        {
            var item = GetCacheItem(id);
            // Unlike GetAsync this never fetches and does not touch LastUsed; a missing item gives
            // default(T).
            return item == null ? default : item.Get();
        }

        public ISydenorCacheItem<K, T> GetCacheItem(K id)
        {
            lock (items)
                return items.TryGetValue(id.Key, out var item) ? item : null;
        }

        public async Task<T> GetForceRefreshAsync(K id, CancellationToken ct = default)
        {
            var item = GetCacheItem(id);
            // Ignores the validity window and the invalidation flag; there is no fallback, so a
            // provider failure propagates and the existing item stays as it was.
            var fresh = item == null ? await provider.ResolveAsync(id, ct).ConfigureAwait(false) : await provider.Refresh(item, ct).ConfigureAwait(false);
            return Store(fresh).Get();
        }

        public Task DeleteItemAsync(K id, CancellationToken ct = default)
        {
            var item = GetCacheItem(id);
            if (item != null)
                Remove(item);
            return Task.CompletedTask;
        }

        public Task CleanUnusedItemsAsync(CancellationToken ct = default)
        {
            var now = Now;
            // An item goes when its life has ended or it has gone unused too long: one created on
            // day 0 with 30 days of life goes after day 30, and one last used on day 20 with the
            // 14 day tolerance goes after day 34.
            foreach (var item in Snapshot().Where(i => i.CreatedAt + i.LifeTime < now || i.LastUsed + setup.UnusedTolerance < now))
                Remove(item);
            return Task.CompletedTask;
        }

        public Task CleanOversizeItemsAsync(CancellationToken ct = default)
        {
            if (setup.MaxSizeInBytes == null)
                return Task.CompletedTask;
            // Least recently used items go first until the total fits: sizes of 30, 20 and 10 MB
            // in that LastUsed order against a 50 MB limit total 60 MB, so the 30 MB item is
            // removed, 30 MB remain and the loop stops.
            var all = Snapshot().OrderBy(i => i.LastUsed).ToList();
            var size = all.Sum(i => i.Size);
            foreach (var item in all)
            {
                if (size <= setup.MaxSizeInBytes)
                    break;
                size -= item.Size;
                Remove(item);
            }
            return Task.CompletedTask;
        }

        public async Task CleanUpAsync(CancellationToken ct = default)
        {
            // Unused items are removed before the size check, so the size pass works only on what
            // is left.
            await CleanUnusedItemsAsync(ct);
            await CleanOversizeItemsAsync(ct);
        }

        public Task DeleteAllAsync(CancellationToken ct = default)
        {
            foreach (var item in Snapshot())
                Remove(item);
            return Task.CompletedTask;
        }

        public Task InvalidateAllAsync(CancellationToken ct = default)
        {
            foreach (var item in Snapshot())
                item.IsInvalidated = true;
            SavePersistedItems();
            return Task.CompletedTask;
        }

        public Task InvalidateAsync(K id, CancellationToken ct = default)
        {
            var item = GetCacheItem(id);
            if (item != null)
            {
                item.IsInvalidated = true;
                SavePersistedItems();
            }
            return Task.CompletedTask;
        }

        public bool Exist(K id) => GetCacheItem(id) != null;

        public Task<T> AddOrUpdateAsync(K id, T data, CancellationToken ct = default)
        {
            var item = GetCacheItem(id);
            // An existing item goes through provider.Update so it keeps its Id and creation time;
            // a new one goes through provider.Add without API metadata.
            return Task.FromResult(Store(item == null ? provider.Add(id, data) : provider.Update(data, item)).Get());
        }

        /// <summary>
        /// The current value, or default(T) when there is none, is handed to updateFnc, and its
        /// result is stored as in the plain overload.
        /// </summary>
        public async Task<T> AddOrUpdateAsync(K id, Func<T, Task<T>> updateFnc, CancellationToken ct = default) =>
            await AddOrUpdateAsync(id, await updateFnc(Get(id)).ConfigureAwait(false), ct).ConfigureAwait(false);

        private ISydenorCacheItem<K, T> Store(ISydenorCacheItem<K, T> item)
        {
            // A provider that returns null yields a blank item holding default(T) that is not
            // stored, so callers receive default(T) instead of an exception.
            if (item == null)
                return new BasicCacheItem<K, T>(new SydenorCacheItemSettings<K>(), default);
            lock (items)
                items[item.Id.Key] = item;
            SavePersistedItems();
            return item;
        }

        private void Remove(ISydenorCacheItem<K, T> item)
        {
            // The item leaves memory before the provider deletes its value, and a failing delete
            // is only logged, so the item is gone from the cache either way and the list is saved
            // afterwards.
            lock (items)
                items.Remove(item.Id.Key);
            try
            {
                provider.Delete(item);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cache {Name}: deleting {Key} failed: {Message}", setup.Name, item.Id.Key, e.Message);
            }
            SavePersistedItems();
        }

        private List<ISydenorCacheItem<K, T>> Snapshot()
        {
            // A copy taken under the lock, so callers can iterate and call Remove, which takes the
            // lock again, without changing the collection being iterated.
            lock (items)
                return items.Values.ToList();
        }

        /// <summary>
        /// Unlike the value folder of CustomCacheItemDao, null or empty parts are dropped here:
        /// with no parents, no FirebaseUid and the name "n", the list key is "cache/n-items".
        /// </summary>
        private string ItemsKey => string.Join("/", new[] { "cache" }.Concat(setup.PersistenceParents ?? Array.Empty<string>())
            .Append(setup.FirebaseUid).Append(setup.Name + "-items").Where(p => !string.IsNullOrEmpty(p)));

        private class PersistedItem
        {
            /// <summary>
            /// Holds the key's SerializationData, which LoadPersistedItems feeds back into Init on
            /// a new key object.
            /// </summary>
            public string Key { get; set; }
            public DateTimeOffset CreatedAt { get; set; }
            public DateTimeOffset LastUpdated { get; set; }
            public DateTimeOffset LastUsed { get; set; }
            public TimeSpan LifeTime { get; set; }
            public TimeSpan ValidityTime { get; set; }
            public long Size { get; set; }
            public string ETag { get; set; }
            public bool IsInvalidated { get; set; }
        }

        private void SavePersistedItems()
        {
            if (storage == null)
                return;
            // Rewrites the whole list on each change; the values themselves are not part of it and
            // stay with the provider.
            storage.SaveJson(ItemsKey, Snapshot().Select(i => new PersistedItem
            {
                Key = i.Id.SerializationData, CreatedAt = i.CreatedAt, LastUpdated = i.LastUpdated, LastUsed = i.LastUsed,
                LifeTime = i.LifeTime, ValidityTime = i.ValidityTime, Size = i.Size, ETag = i.ETag, IsInvalidated = i.IsInvalidated
            }).ToList());
        }

        private void LoadPersistedItems()
        {
            if (storage == null)
                return;
            foreach (var persisted in storage.LoadJson<List<PersistedItem>>(ItemsKey) ?? new List<PersistedItem>())
            {
                try
                {
                    // K needs a public parameterless constructor; the key is then rebuilt by Init
                    // from the stored text.
                    var key = Activator.CreateInstance<K>();
                    key.Init(persisted.Key);
                    var definition = new BasicCacheItem<K, T>(new SydenorCacheItemSettings<K>
                    {
                        Id = key, CreatedAt = persisted.CreatedAt, LastUpdated = persisted.LastUpdated, LastUsed = persisted.LastUsed,
                        LifeTime = persisted.LifeTime, ValidityTime = persisted.ValidityTime, Size = persisted.Size, ETag = persisted.ETag
                    }, default) { IsInvalidated = persisted.IsInvalidated };
                    // The definition carries default(T); the provider decides whether and how to
                    // load the value, and a null result drops the entry.
                    var item = provider.Load(definition);
                    if (item != null)
                        lock (items)
                            items[key.Key] = item;
                }
                catch (Exception e)
                {
                    // Each entry is guarded on its own, so an unreadable entry, such as an enum
                    // name that does not parse, only skips that item.
                    Log.Warn(e, "Cache {Name}: a stored item could not be loaded: {Message}", setup.Name, e.Message);
                }
            }
        }
    }

    /// <summary>
    /// A cache whose items are named by a string.
    /// </summary>
    public class SydenorStringCache<T> : ISydenorCache<T>
    {
        private readonly SydenorCache<SydenorCacheStringKey, T> cache;

        public SydenorStringCache(SydenorCache<SydenorCacheStringKey, T> cache)
        {
            this.cache = cache;
        }

        /// <summary>
        /// A new key object per call works because lookups use the Key text, not object identity.
        /// </summary>
        private static SydenorCacheStringKey Key(string id) => new SydenorCacheStringKey(id);

        public Task<T> GetAsync(string id, CancellationToken ct = default) => cache.GetAsync(Key(id), ct);
        public T Get(string id) => cache.Get(Key(id));
        public ISydenorCacheItem<SydenorCacheStringKey, T> GetCacheItem(string id) => cache.GetCacheItem(Key(id));
        public Task<T> GetForceRefreshAsync(string id, CancellationToken ct = default) => cache.GetForceRefreshAsync(Key(id), ct);
        public Task DeleteItemAsync(string id, CancellationToken ct = default) => cache.DeleteItemAsync(Key(id), ct);
        public Task CleanUnusedItemsAsync(CancellationToken ct = default) => cache.CleanUnusedItemsAsync(ct);
        public Task CleanOversizeItemsAsync(CancellationToken ct = default) => cache.CleanOversizeItemsAsync(ct);
        public Task CleanUpAsync(CancellationToken ct = default) => cache.CleanUpAsync(ct);
        public Task DeleteAllAsync(CancellationToken ct = default) => cache.DeleteAllAsync(ct);
        public Task InvalidateAllAsync(CancellationToken ct = default) => cache.InvalidateAllAsync(ct);
        public Task InvalidateAsync(string id, CancellationToken ct = default) => cache.InvalidateAsync(Key(id), ct);
        public bool Exist(string id) => cache.Exist(Key(id));
        public Task<T> AddOrUpdateAsync(string id, T data, CancellationToken ct = default) => cache.AddOrUpdateAsync(Key(id), data, ct);
        public Task<T> AddOrUpdateAsync(string id, Func<T, Task<T>> updateFnc, CancellationToken ct = default) => cache.AddOrUpdateAsync(Key(id), updateFnc, ct);
    }
}
