/*
 * One video sync point pairing a route distance with a video time, bound to JSON "distance" and
 * "time".
 */
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    public class RouteVideoPointData
    {
        [JsonPropertyName("distance")]
        public double Distance { get; set; }
        
        [JsonPropertyName("time")]
        public double VideoTime { get; set; }
    }
}
