/*
 * Recommendation response that adds the recommended routes, read from the JSON field routes, to
 * the inherited recommendation id.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Recommendation.Model
{
    public class RecommendRoutesResponseData : BaseRecommendationsResponseData
    {
        [JsonPropertyName("routes")]
        public List<RouteOverviewData> Routes { get; set; }
    }
}
