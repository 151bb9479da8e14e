/*
 * Holds a route's AR file URL and AR version, bound to the JSON names "arFileUrl" and "arVersion".
 */
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    public class RouteArPropertiesData
    {
        [JsonPropertyName("arFileUrl")]
        public string ArFileUrl { get; set; }

        [JsonPropertyName("arVersion")]
        public int ArVersion { get; set; }
    }
}
