/*
 * Cache keys compare by their Key text and runtime type. They can be rebuilt from the
 * SerializationData text by a parameterless constructor followed by Init, which is what the cache
 * does when it loads its stored item list. The string key uses the text itself, and the enum key
 * uses the member name.
 */
using System;

namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// Keys are equal when their Key texts are; SerializationData restores the key through Init.
    /// </summary>
    public abstract class BaseSydenorCacheKey : ISydenorCacheKey
    {
        public abstract string Key { get; protected set; }

        public string SerializationData { get; protected set; }

        /// <summary>
        /// False for a null or empty Key.
        /// </summary>
        public bool HasValue => !string.IsNullOrEmpty(Key);

        public virtual void Init(string serializationData) => SerializationData = serializationData;

        /// <summary>
        /// Both the runtime type and the Key must match, so a string key "Red" and an enum key Red
        /// are never equal.
        /// </summary>
        public bool Equals(ISydenorCacheKey other) => other != null && other.GetType() == GetType() && other.Key == Key;

        public override bool Equals(object obj) => obj is ISydenorCacheKey key && Equals(key);

        public override int GetHashCode() => Key?.GetHashCode() ?? 0;

        public override string ToString() => Key;
    }

    public sealed class SydenorCacheStringKey : BaseSydenorCacheKey
    {
        public SydenorCacheStringKey()
        {
        }

        public SydenorCacheStringKey(string key)
        {
            Key = key;
            SerializationData = key;
        }

        public override string Key { get; protected set; }

        public override void Init(string serializationData)
        {
            base.Init(serializationData);
            Key = serializationData;
        }
    }

    public sealed class SydenorCacheEnumKey<TEnum> : BaseSydenorCacheKey where TEnum : struct, Enum
    {
        public SydenorCacheEnumKey()
        {
        }

        public SydenorCacheEnumKey(TEnum key)
        {
            EnumKey = key;
            Key = key.ToString();
            SerializationData = Key;
        }

        public TEnum EnumKey { get; private set; }

        public override string Key { get; protected set; }

        public override void Init(string serializationData)
        {
            base.Init(serializationData);
            // Enum.Parse throws when the text names no member of TEnum; the cache's loading of its
            // item list catches that per entry and skips the item.
            EnumKey = Enum.Parse<TEnum>(serializationData);
            Key = serializationData;
        }
    }
}
