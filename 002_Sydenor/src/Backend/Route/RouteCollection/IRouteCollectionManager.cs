/*
 * Manages route collections asynchronously. It lists user collections and global collections and
 * loads a collection's detail by slug, with optional sorting and paging. It also changes which
 * routes a collection holds, changes favourites and refreshes an unfinished collection. Every
 * method takes an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Sort;

namespace Sydenor.Backend.Route.RouteCollection
{
    public interface IRouteCollectionManager
    {
        Task<IReadOnlyList<Model.RouteCollection>> GetUserCollectionsAsync(CancellationToken ct = default);
        Task<IReadOnlyList<Model.RouteCollection>> GetGlobalCollectionsAsync(CancellationToken ct = default);
        
        /// <summary>
        /// Both detail calls default to a null sort key and descending order; the Next variant also
        /// pages the results with an offset and a limit.
        /// </summary>
        Task<RouteCollectionDetail> GetCollectionDetailAsync(string slug, string sortKey = null, SortOrder sortOrder = SortOrder.Descending, CancellationToken ct = default);
        Task<RouteCollectionDetail> GetNextCollectionDetailAsync(string slug, int offset, int limit, string sortKey = null, SortOrder sortOrder = SortOrder.Descending, CancellationToken ct = default);
        
        /// <summary>
        /// Changes to a collection take a route id and a collection slug, while the favourite calls
        /// take only the route id.
        /// </summary>
        Task AddToCollectionAsync(int routeId, string slug, CancellationToken ct = default);
        Task RemoveFromCollectionAsync(int routeId, string slug, CancellationToken ct = default);
        Task AddToFavouriteAsync(int routeId, CancellationToken ct = default);
        Task RemoveFromFavouriteAsync(int routeId, CancellationToken ct = default);
        
        Task RefreshUnfinishedCollectionAsync(CancellationToken ct = default);
    }
}
