/*
 * Keeps bookkeeping records for cache items: Init reads them from a source and returns them, and
 * later calls add, delete, invalidate or look up records, with TotalSize reporting their size.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache
{
    public interface ISydenorCacheMetaDataProvider
    {
        List<ISydenorCacheItem> Init(string source);

        Task AddOrUpdate(ISydenorCacheItem item);

        Task Delete(ISydenorCacheItem item);

        Task DeleteAll(IEnumerable<ISydenorCacheItem> items);

        Task DeleteItemsInvalidateOthersAsync(IEnumerable<ISydenorCacheItem> items);

        Task<ISydenorCacheItem> TryGetItemAsync(ISydenorCacheKey id);

        Task InvalidateAllAsync();

        Task InvalidateItemAsync(ISydenorCacheKey id);

        long TotalSize { get; }
    }
}
