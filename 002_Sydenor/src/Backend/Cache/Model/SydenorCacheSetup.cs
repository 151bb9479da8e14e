/*
 * Holds the settings of one cache and of one item, and the item class that providers hand to the
 * cache. BasicCacheItem is built either from a settings object for a new item or from an existing
 * item to give it a new value. Id and CreatedAt are read-only, while the timing and size fields
 * stay writable so the cache can touch or invalidate an item in place.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// How one cache behaves. An item older than its validity time is fetched again on use; one
    /// older than its life time, or unused longer than UnusedTolerance, is removed at clean-up.
    /// </summary>
    public class SydenorCacheSetup
    {
        public string Name { get; set; }
        public string FirebaseUid { get; set; }
        /// <summary>
        /// By default an item is removed after 30 days of life, refetched 10 minutes after an
        /// update and removed after 14 days without use, and the total size is held to 50 MiB, that
        /// is 52,428,800 bytes; a null MaxSizeInBytes turns the size check off.
        /// </summary>
        public TimeSpan DefaultItemLifeTime { get; set; } = TimeSpan.FromDays(30);
        public TimeSpan DefaultItemValidityTime { get; set; } = TimeSpan.FromMinutes(10);
        public TimeSpan UnusedTolerance { get; set; } = TimeSpan.FromDays(14);
        public long? MaxSizeInBytes { get; set; } = 50L * 1024 * 1024;
        public bool Persisting { get; set; }
        public bool CleanUpOnStart { get; set; } = true;
        public bool InvalidateDataOnStartUp { get; set; }
        public IReadOnlyList<string> PersistenceParents { get; set; } = Array.Empty<string>();
    }

    public class SydenorCacheItemSettings<K> where K : ISydenorCacheKey
    {
        public K Id { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
        public DateTimeOffset LastUsed { get; set; }
        public TimeSpan LifeTime { get; set; }
        public TimeSpan ValidityTime { get; set; }
        public long Size { get; set; }
        public string ETag { get; set; }
    }

    public class BasicCacheItem<K, T> : ISydenorCacheItem<K, T> where K : ISydenorCacheKey
    {
        private readonly T value;

        /// <summary>
        /// Settings carry no invalidation flag, so an item built here starts valid unless the
        /// caller sets IsInvalidated afterwards.
        /// </summary>
        public BasicCacheItem(SydenorCacheItemSettings<K> settings, T value)
        {
            Id = settings.Id;
            CreatedAt = settings.CreatedAt;
            LastUpdated = settings.LastUpdated;
            LastUsed = settings.LastUsed;
            LifeTime = settings.LifeTime;
            ValidityTime = settings.ValidityTime;
            Size = settings.Size;
            ETag = settings.ETag;
            this.value = value;
        }

        /// <summary>
        /// The same item with a new value.
        /// </summary>
        public BasicCacheItem(ISydenorCacheItem<K> item, T value)
        {
            // Every field is copied, including the invalidation flag, so a caller that wants a
            // freshly updated item resets LastUpdated, LastUsed and IsInvalidated itself.
            Id = item.Id;
            CreatedAt = item.CreatedAt;
            LastUpdated = item.LastUpdated;
            LastUsed = item.LastUsed;
            LifeTime = item.LifeTime;
            ValidityTime = item.ValidityTime;
            Size = item.Size;
            ETag = item.ETag;
            IsInvalidated = item.IsInvalidated;
            this.value = value;
        }

        public K Id { get; }
        /// <summary>
        /// Both give null when the item has no Id.
        /// </summary>
        public string SerializationKeyData => Id?.SerializationData;
        public string LocalStoreId => Id?.Key;
        public DateTimeOffset CreatedAt { get; }
        public DateTimeOffset LastUpdated { get; set; }
        public long Size { get; set; }
        public DateTimeOffset LastUsed { get; set; }
        public TimeSpan LifeTime { get; set; }
        public TimeSpan ValidityTime { get; set; }
        public string ETag { get; set; }
        public bool IsInvalidated { get; set; }

        public T Get() => value;
    }
}
