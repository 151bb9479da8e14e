/*
 * Builds the immutable parameter set for a route search from the user's route filter and a
 * pagination. Distance, ascent and slope ranges are read as min/max pairs from the filter, and
 * author, country and tag lists are copied into new lists, with a missing list becoming empty. The
 * content-source string comes from the community-routes switch, while offset and limit come from
 * the pagination. Each field is read once, so later changes to the filter do not reach an existing
 * query.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Search.Model
{
    /// <summary>
    /// The parameters of one route search request, read from a route filter and a page. Bounds the
    /// filter has no control for (ETA, latitude, longitude, multi-lap, collection) stay null.
    /// </summary>
    public class SearchQuery
    {
        /// <summary>
        /// Creates a new query from the default filter state on every access, so callers never
        /// share one instance.
        /// </summary>
        public static SearchQuery EmptyQuery => new(RouteFilterData.DefaultState);

        public string SearchTerm { get; }
        public double? MinDistance { get; }
        public double? MaxDistance { get; }
        public double? MinAscended { get; }
        public double? MaxAscended { get; }
        public double? MinEta { get; }
        public double? MaxEta { get; }
        public double? MinMaxSlope { get; }
        public double? MaxMaxSlope { get; }
        public double? MinAvgSlope { get; }
        public double? MaxAvgSlope { get; }
        public double? MinLatitude { get; }
        public double? MaxLatitude { get; }
        public double? MinLongitude { get; }
        public double? MaxLongitude { get; }
        /// <summary>
        /// Never null; a filter without authors gives an empty list.
        /// </summary>
        public List<string> CreatedBy { get; }
        /// <summary>Two-letter country codes.</summary>
        public List<string> Countries { get; }
        public List<string> RouteTags { get; }
        public bool? MultiLapOnly { get; }
        public string InCollectionSlug { get; }
        /// <summary>"public" when community routes are included, else "ownedAndOfficial" (the ranges the workout search sends).</summary>
        public string ContentSource { get; }
        public bool CreatedByFriends { get; }
        public bool CreatedByMe { get; }
        public bool IncludeNonAR { get; }
        public int Offset { get; }
        public int Limit { get; }
        public string SortBy { get; }
        /// <summary>
        /// Copied from the filter together with SortBy; the two are not checked against each other.
        /// </summary>
        public Sort.SortOrder SortOrder { get; }

        public SearchQuery(RouteFilterData filter, RequestPagination pagination = null)
        {
            // A missing pagination is replaced with a new RequestPagination, so Offset and Limit
            // take its default values.
            pagination ??= new RequestPagination();
            SearchTerm = filter.SearchedText;
            (MinDistance, MaxDistance) = filter.Distance;
            (MinAscended, MaxAscended) = filter.Ascended;
            (MinMaxSlope, MaxMaxSlope) = filter.MaxSlope;
            (MinAvgSlope, MaxAvgSlope) = filter.AvgSlope;
            CreatedBy = filter.Authors?.ToList() ?? new List<string>();
            // Only each country's two-letter code is sent; e.g. a filter holding two countries
            // gives a list of their two codes.
            Countries = filter.Countries?.Select(c => c.TwoLetterCode).ToList() ?? new List<string>();
            RouteTags = filter.SelectedTags?.ToList() ?? new List<string>();
            // The flag picks between the only two strings this class ever sends.
            ContentSource = filter.IncludeCommunityRoutes ? "public" : "ownedAndOfficial";
            CreatedByFriends = filter.CreatedByFriends;
            CreatedByMe = filter.CreatedByMe;
            IncludeNonAR = filter.IncludeNonArRoutes;
            Offset = pagination.Offset;
            Limit = pagination.Limit;
            SortBy = filter.SortBy;
            SortOrder = filter.SortOrder;
        }
    }
}
