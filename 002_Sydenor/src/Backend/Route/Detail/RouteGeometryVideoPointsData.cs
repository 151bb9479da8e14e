/*
 * Holds a route's parsed geometry points and video points, bound to the same "geometry" and
 * "video_points" keys that RouteDataFactory reads.
 */
using Sydenor.Backend.Route.Model;
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    public class RouteGeometryVideoPointsData
    {
        [JsonPropertyName("geometry")]
        public RouteGeometryPointData[] Geometry { get; set; }

        [JsonPropertyName("video_points")]
        public RouteVideoPointData[] VideoPoints { get; set; }
    }
}
