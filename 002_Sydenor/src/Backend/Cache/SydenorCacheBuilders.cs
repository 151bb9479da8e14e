/*
 * Builds caches in a fluent style. Each With method changes one shared SydenorCacheSetup and
 * returns the concrete builder, and a build call first makes the provider from that setup and then
 * the cache. The self-referencing TSelf parameter lets chained calls on SydenorStringCacheBuilder
 * or SydenorCompositeCacheBuilder keep their own type, so Build or BuildComposite stays reachable.
 * BasicSydenorCacheBuilderFactory hands every builder the same date and time provider.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Collects the setup of one cache; the provider is made from the finished setup.
    /// </summary>
    public abstract class SydenorCacheBuilder<TSelf, K, T> where TSelf : SydenorCacheBuilder<TSelf, K, T> where K : ISydenorCacheKey
    {
        private readonly Func<SydenorCacheSetup, BaseCacheItemProvider<K, T>> itemProviderCreator;
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        /// <summary>
        /// The same object is passed to the provider and to the cache, so they share it; changing
        /// it through the builder after a build also changes the built cache's setup.
        /// </summary>
        protected readonly SydenorCacheSetup Setup;

        protected SydenorCacheBuilder(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<K, T>> itemProviderCreator, ICurrentDateTimeProvider dateTimeProvider)
        {
            Setup = new SydenorCacheSetup { Name = name };
            this.itemProviderCreator = itemProviderCreator;
            this.dateTimeProvider = dateTimeProvider;
        }

        private TSelf Self(Action<SydenorCacheSetup> change)
        {
            change(Setup);
            // The cast holds because every subclass shown passes itself as TSelf.
            return (TSelf)this;
        }

        public TSelf WithFirebaseUid(string firebaseUid) => Self(s => s.FirebaseUid = firebaseUid);
        public TSelf WithDefaultLifeTime(TimeSpan lifeTime) => Self(s => s.DefaultItemLifeTime = lifeTime);
        public TSelf WithDefaultItemTimeValidity(TimeSpan validity) => Self(s => s.DefaultItemValidityTime = validity);
        public TSelf WithInvalidateDataOnStartUp() => Self(s => s.InvalidateDataOnStartUp = true);
        public TSelf WithoutInvalidateDataOnStartUp() => Self(s => s.InvalidateDataOnStartUp = false);
        /// <summary>
        /// A null limit makes CleanOversizeItemsAsync return at once.
        /// </summary>
        public TSelf WithoutSizeLimitation() => Self(s => s.MaxSizeInBytes = null);
        public TSelf WithPersisting() => Self(s => s.Persisting = true);
        public TSelf WithoutPersisting() => Self(s => s.Persisting = false);
        public TSelf WithoutCleanUpOnStart() => Self(s => s.CleanUpOnStart = false);
        /// <summary>
        /// A null array is stored as empty, so path building never sees null.
        /// </summary>
        public TSelf WithPersistenceParents(string[] parents) => Self(s => s.PersistenceParents = parents ?? Array.Empty<string>());

        /// <summary>
        /// The provider creator receives the finished setup, so its defaults, such as the item life
        /// time, are final. Building runs the cache constructor, which loads stored items and may
        /// invalidate and clean up before it returns. Storage is looked up through IoC only for a
        /// persisting cache.
        /// </summary>
        protected SydenorCache<K, T> BuildCache() =>
            new SydenorCache<K, T>(Setup, itemProviderCreator(Setup), dateTimeProvider, Setup.Persisting ? IoC.Get<IStorageManager>() : null);
    }

    public class SydenorStringCacheBuilder<T> : SydenorCacheBuilder<SydenorStringCacheBuilder<T>, SydenorCacheStringKey, T>
    {
        public SydenorStringCacheBuilder(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<SydenorCacheStringKey, T>> itemProviderCreator, ICurrentDateTimeProvider dateTimeProvider)
            : base(name, itemProviderCreator, dateTimeProvider)
        {
        }

        /// <summary>
        /// Wraps the cache so callers use plain strings as ids.
        /// </summary>
        public ISydenorCache<T> Build() => new SydenorStringCache<T>(BuildCache());
    }

    public class SydenorCompositeCacheBuilder<K, T> : SydenorCacheBuilder<SydenorCompositeCacheBuilder<K, T>, K, T> where K : ISydenorCacheKey
    {
        public SydenorCompositeCacheBuilder(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<K, T>> itemProviderCreator, ICurrentDateTimeProvider dateTimeProvider)
            : base(name, itemProviderCreator, dateTimeProvider)
        {
        }

        public ISydenorCache<K, T> BuildComposite() => BuildCache();
    }

    public class BasicSydenorCacheBuilderFactory : ISydenorCacheBuilderFactory
    {
        private readonly ICurrentDateTimeProvider dateTimeProvider;

        public BasicSydenorCacheBuilderFactory(ICurrentDateTimeProvider dateTimeProvider)
        {
            this.dateTimeProvider = dateTimeProvider;
        }

        public SydenorCompositeCacheBuilder<K, T> GetCompositeCacheBuilder<K, T>(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<K, T>> itemProviderCreator)
            where K : ISydenorCacheKey =>
            new SydenorCompositeCacheBuilder<K, T>(name, itemProviderCreator, dateTimeProvider);

        public SydenorStringCacheBuilder<T> GetStringCacheBuilder<T>(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<SydenorCacheStringKey, T>> itemProviderCreator) =>
            new SydenorStringCacheBuilder<T>(name, itemProviderCreator, dateTimeProvider);
    }
}
