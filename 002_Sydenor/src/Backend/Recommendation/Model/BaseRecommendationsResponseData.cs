/*
 * Base class for recommendation API responses, mapping the shared JSON field recommendationId.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Recommendation.Model
{
    public class BaseRecommendationsResponseData
    {
        [JsonPropertyName("recommendationId")]
        public string RecommendationId { get; set; }
    }
}
