using System.Text.Json.Serialization;

namespace Sydenor.Backend.Route.Model
{
    /// <summary>
    /// A route's summary as the legacy gateway sends it in lists (trending, recommended,
    /// collections).
    /// </summary>
    public class RouteOverviewData
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("distanceMeters")] public double DistanceMeters { get; set; }
        [JsonPropertyName("ascendedMeters")] public double AscendedMeters { get; set; }
        [JsonPropertyName("thumbnails")] public RouteThumbnailsData Thumbnails { get; set; }
    }

    /// <summary>
    /// Image links of a route or a collection in three sizes.
    /// </summary>
    public class RouteThumbnailsData
    {
        [JsonPropertyName("small")] public string Small { get; set; }
        [JsonPropertyName("medium")] public string Medium { get; set; }
        [JsonPropertyName("large")] public string Large { get; set; }
    }
}
