using Sydenor.Backend.Cache;

namespace Sydenor.Backend.Cache.Model
{
    /// <summary>A request for one cached item, answered from the cache or from the server.</summary>
    internal sealed class CacheItemQuery<K> where K : ISydenorCacheKey
    {
        public CacheItemQueryType Type { get; }
        public K Key { get; }

        public CacheItemQuery(CacheItemQueryType type, K key)
        {
            Type = type;
            Key = key;
        }
    }

    /// <summary>One change to a cache; the key is unset for the whole-cache manipulations.</summary>
    internal sealed class CacheManipulation<K> where K : ISydenorCacheKey
    {
        public CacheManipulationType Type { get; }
        public K Key { get; }

        public CacheManipulation(CacheManipulationType type, K key = default)
        {
            Type = type;
            Key = key;
        }
    }
}
