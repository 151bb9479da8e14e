using System;
using Newtonsoft.Json;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Builder used to create generic SydenorCaches.
    /// </summary>
    public interface ISydenorCacheBuilderFactory
    {
        /// <summary>
        /// Creates a composite cache builder instance.
        /// To build the composite cache, provide key type and data type as generic parameters.
        /// </summary>
        /// <param name="name">Name of a composite SydenorCache.</param>
        /// <param name="itemProviderCreator">Function that takes <see cref="SydenorCacheSetup"/> as a parameter and returns that instance of the provided SydenorCache.</param>
        /// <typeparam name="K">Type of a serializable key that is a subtype of <see cref="ISydenorCacheKey"/></typeparam>
        /// <typeparam name="T">Data type that has a public serializable parameterless constructor.</typeparam>
        /// <returns>Composite cache builder.</returns>
        SydenorCompositeCacheBuilder<K, T> GetCompositeCacheBuilder<K, T>(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<K, T>> itemProviderCreator) 
            where K : ISydenorCacheKey;

        /// <summary>
        /// Creates a "String" cache builder instance.
        /// String caches use String key and String data in its internal database. It is necessary to provide generics type to define the type of the data that will used 
        /// as original { T } and will be serialized and deserialized by provided <see cref="JsonSerializerSettings"/>.
        /// </summary>
        /// <param name="name">Name of a string SydenorCache.</param>
        /// <param name="itemProviderCreator">Function that takes <see cref="SydenorCacheSetup"/> and <see cref="JsonSerializerSettings"/> as parameters and returns that instance of the provided SydenorCache.</param>
        /// <typeparam name="T">Data type that has a public serializable parameterless constructor.</typeparam>
        /// <returns>String cache builder.</returns>
        SydenorStringCacheBuilder<T> GetStringCacheBuilder<T>(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<SydenorCacheStringKey, T>> itemProviderCreator);
    }
}
