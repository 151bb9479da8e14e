/*
 * Charge request body naming a resource by id and type; the charge operation writes the type as a
 * camelCase string.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Coins.Model
{
    public class ChargeRequestData
    {
        [JsonPropertyName("resourceId")]
        public string ResourceId { get; set; }
        
        [JsonPropertyName("resourceType")]
        public ChargeRequestResourceType ResourceType { get; set; }
    }
}
