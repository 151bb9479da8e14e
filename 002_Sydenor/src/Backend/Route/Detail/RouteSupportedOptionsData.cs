/*
 * Holds whether a route supports the multi-lap and panorama options, bound to "multiLap" and
 * "panorama".
 */
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    public class RouteSupportedOptionsData
    {
        [JsonPropertyName("multiLap")]
        public bool MultiLap { get; set; }
        [JsonPropertyName("panorama")]
        public bool Panorama { get; set; }
    }
}
