using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;

namespace Sydenor.Backend.ContentProvider
{
    public interface IContentProvider
    {
        /// <summary>
        /// Returns content container with the corresponding entity for the requested address.
        /// Returned container does not contain entities with children which must be loaded individually.
        /// </summary>
        /// <param name="address">Address originally created in app or by serialization of string address.</param>
        /// <param name="forceLoad">Forced data should ignore caching with overtime and use cache as the data source. So you are sure that you result will be always fresh.</param>
        /// <param name="ct">Operation cancellation token.</param>
        Task<IContentContainer> GetContentContainerAsync(IAddressable address, bool forceLoad = false, CancellationToken ct = default);

        /// <summary>
        /// Method the loads more entities in a collection.
        /// </summary>
        /// <param name="address">Address to be loaded.</param>
        /// <param name="loadMore">Filter to load next entities, after those you currenlty have in your collection.</param>
        /// <param name="ct">The operation cancellation token.</param>
        Task<IReadOnlyList<IContentContainer>> LoadMoreAsync(IAddressable address, ILoadMoreContext loadMore, CancellationToken ct = default);

        /// <summary>
        /// Forces the content provider to initialize new collection data according to currently logged in user.
        ///
        /// Content provider will by default always serve cached data if any provided. When logged in user changes,
        /// the cached collection data will no longer apply and content provider must be initialized with this method.
        /// </summary>
        Task<bool> InitializeContentProvider(CancellationToken ct = default);
    }
}
