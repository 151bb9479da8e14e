using Sydenor.Backend.Cache.Provider;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Item dao for saving, updating and getting cached item from <see cref="ISydenorLocalStorage"/>.
    /// </summary>
    public interface ICachedItemDao<T>
    {
        /// <summary>
        /// Overwrites any value already stored under the same key.
        /// </summary>
        void SaveOrUpdate(ISydenorCacheKey id, T value);
        T Get(ISydenorCacheKey id);
        bool Exists(ISydenorCacheKey id);
        void Delete(ISydenorCacheKey id);
    }
}
