using System.Collections.Generic;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Route.Search.Model
{
    /// <summary>
    /// Results of one route search; TotalCount is optional and can be left null.
    /// </summary>
    public class RouteSearchResult
    {
        public IReadOnlyList<IContentData> Items { get; }
        public int? TotalCount { get; }
        
        /// <summary>
        /// This will replace the default title of header in routes search results
        /// </summary>
        public string ResultsHeaderTitle { get; }

        public RouteSearchResult(List<IContentData> routes, int? totalCount = null, string resultsHeaderTitle = null)
        {
            // The list is stored as given, so later changes to it show through Items.
            Items = routes;
            TotalCount = totalCount;
            ResultsHeaderTitle = resultsHeaderTitle;
        }
    }
}
