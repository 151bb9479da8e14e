/*
 * Gathers the route operations of the backend. It covers route details and overviews, search and
 * its filters, rating, geometry video points fetched by URL, user collections addressed by slug,
 * favourite toggles, segments with expected results and trophies, and pace partners. Nearly every
 * method is asynchronous and takes an optional cancellation token, and most lookups return
 * nullable results that callers must check. RouteCompletion gives a route's ride progress.
 */
using System.Collections.Generic;
using MPCommon.Messages;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Sort;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Implicit values: NotRidden 0, InProgress 1, Completed 2; the zero default is NotRidden.
    /// </summary>
    public enum RouteCompletion
    {
        NotRidden,
        InProgress,
        Completed,
    }

    public interface IRouteManager
    {
        Task<RouteDetail?> GetRouteDetailAsync(int routeId,
            bool force = false,
            CancellationToken token = default);

        Task<RouteDetail?> GetCreatorPreviewRouteDetail(string filePath, CancellationToken ct = default);

        Task<Dictionary<string, CountryIso3166>> GetCountriesAsync(CancellationToken ct = default);

        /// <summary>
        /// searchForWorkout defaults to false, so a plain call runs a route search.
        /// </summary>
        Task<RouteSearchResult?> SearchAsync(SearchQuery query, bool searchForWorkout = false, CancellationToken ct = default);
        Task<IReadOnlyList<RouteOverview>?> GetRouteOverviewsAsync(IEnumerable<int> ids, CancellationToken ct = default);
        Task<RouteOverview?> GetRouteOverviewAsync(int id, CancellationToken ct = default);

        Task<IReadOnlyList<RouteTagGroupData>?>
            GetRouteSearchFilters(CancellationToken ct = default);
        Task RateRouteAsync(int routeId, int rating, CancellationToken ct = default);
        Task<RouteGeometryVideoPointsData?> FetchRouteGeometryVideoPointsAsync(int id, string url,
            CancellationToken ct = default);
        /// <summary>
        /// The type is fully qualified because RouteCollection is also a namespace in scope.
        /// </summary>
        Task<IReadOnlyList<RouteCollection.Model.RouteCollection>?> GetUserCollectionsAsync(
            CancellationToken ct = default);
        Task<RouteCollection.Model.RouteCollection?> GetDownloadedCollectionAsync(CancellationToken ct = default);
        /// <summary>
        /// When no sortKey is given it is null, and the order defaults to Descending.
        /// </summary>
        Task<RouteCollectionDetail?> GetCollectionDetailAsync(string slug, string? sortKey = null,
            SortOrder sortOrder = SortOrder.Descending, CancellationToken ct = default);
        Task AddToCollectionAsync(int routeId, string slug, CancellationToken ct = default);
        Task RemoveFromCollectionAsync(int routeId, string slug, CancellationToken ct = default);
        Task SetRouteAsFavouriteAsync(int routeId, CancellationToken ct = default);
        Task UnsetRouteAsFavouriteAsync(int routeId, CancellationToken ct = default);

        Task<List<RouteSegment>?> GetRouteSegmentsAsync(int routeId, string? bikeType, IUserProfile user,
            CancellationToken ct = default);

        Task<RouteSegmentExpectedResult?> GetRouteSegmentExpectedResultAsync(string segmentId,
            double timeOnSegment, bool includeLeaderboards = false, CancellationToken ct = default);
        /// <summary>
        /// Offset and limit both default to null, so a call with no arguments passes no paging
        /// bounds.
        /// </summary>
        Task<List<RouteSegmentTrophy>?> GetRouteSegmentTrophiesAsync(int? offset = default, int? limit = default,
            CancellationToken ct = default);

        Task<PacePartnerPassTable?> GetPacePartnersAsync(int routeId, string? bikeType, IUserProfile user, CancellationToken ct = default);

        Task<PacePartnerPass?> FetchPacePartnerPassAsync(string url, CancellationToken ct = default);
    }
}
