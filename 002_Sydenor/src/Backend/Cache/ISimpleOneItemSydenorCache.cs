using UnityEngine;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Simple cache containing single item instance. The instance can be updated simply by call to AddOrUpdate.
    /// The instance is stored in a local file described by its serialization key. It's recommended to keep cache file name to be unique for this instance.
    /// </summary>
    /// <typeparam name="T">Type of the cached item.</typeparam>
    public interface ISimpleOneItemSydenorCache<T>
    {
        /// <summary>
        /// Single cached instance kept in its own file, so the file name must not be shared with
        /// another cache.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Replaces the single stored value; the result reports whether it was stored.
        /// </summary>
        bool AddOrUpdate(T value);
    }
}
