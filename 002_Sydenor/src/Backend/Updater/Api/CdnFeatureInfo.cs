/*
 * Maps one entry of the CDN feature list JSON. Name, description and button text are string
 * dictionaries, each left empty when its field is absent from the JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Updater.Api
{
    public class CdnFeatureInfo
    {
        [JsonPropertyName("image_url")]
        public string ImageUrl { get; set; }

        [JsonPropertyName("deeplink_url")]
        public string DeeplinkUrl { get; set; }

        [JsonPropertyName("name")]
        public Dictionary<string,string> Name { get; set; } = new();

        [JsonPropertyName("description")]
        public Dictionary<string,string> Description { get; set; } = new();

        [JsonPropertyName("cta_button")]
        public Dictionary<string,string> CtaButtonText { get; set; } = new();
    }
}
