/*
 * Defines a cache key that is rebuilt from serialized data and compared by equality with other
 * keys.
 */
using System;

namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheKey : IEquatable<ISydenorCacheKey>
    {
        void Init(string serializationData);

        string SerializationData { get; }

        string Key { get; }

        bool HasValue { get; }
    }
}
