using System;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Cache.Provider.Advanced
{
    /// <summary>
    /// One detail from the back end per id, kept in memory.
    /// </summary>
    public abstract class BaseBffDetailCacheItemProvider<T> : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, T>
    {
        protected BaseBffDetailCacheItemProvider(ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup)
            : base(currentDateTimeProvider, setup)
        {
        }

        /// <summary>Raised with the new value whenever an entry is added or updated.</summary>
        public event Action<T> OnCacheChanged;

        public override ISydenorCacheItem<SydenorCacheStringKey, T> Update(T newValue, ISydenorCacheItem<SydenorCacheStringKey> oldCacheItem)
        {
            var item = base.Update(newValue, oldCacheItem);
            OnCacheChanged?.Invoke(newValue);
            return item;
        }

        public override ISydenorCacheItem<SydenorCacheStringKey, T> Add(SydenorCacheStringKey id, T newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var item = base.Add(id, newValue, apiMetadata);
            OnCacheChanged?.Invoke(newValue);
            return item;
        }
    }
}
