using UnityEngine;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Deprecated type cache. This is deprecated and should not be used. It is advised to use <see cref="ISimpleOneItemSydenorCacheAsync{T}"/> instead.
    /// If you are using this cache type, consider migrating the data to new cache.
    /// </summary>
    /// <typeparam name="T">Type of the cached item.</typeparam>
    public interface ISimpleTypedSydenorCache<T>
    {
        /// <summary>
        /// Deprecated; existing data should move to the one-item async cache.
        /// </summary>
        T Get(string id);

        /// <summary>
        /// Overwrites a value already stored under this id.
        /// </summary>
        bool AddOrUpdate(string id, T newValue);

        void Delete(string id);

        /// <summary>
        /// Number of stored ids.
        /// </summary>
        int Count { get; }
    }
}
