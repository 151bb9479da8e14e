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
    }
}
