using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.LoadMore
{
    /// <summary>
    /// Arguments used to download the next set of <see cref="IContentData"/> entities.
    ///
    /// Example implementation:
    /// <code>
    /// public interface ICollectionTileLoadMore
    /// </code>
    /// </summary>
    public interface ILoadMoreContext
    {
        /// <summary>
        /// Number of items to be loaded.
        /// </summary>
        int Limit { get; }
    }
}
