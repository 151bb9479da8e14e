/*
 * Root of the CDN feature list JSON: the app version string and its feature entries. The entries
 * default to an empty list when features_list is absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Updater.Api
{
    public class CdnFeatureListResult
    {
        [JsonPropertyName("app_version")]
        public string AppVersion { get; set; }

        [JsonPropertyName("features_list")]
        public List<CdnFeatureInfo> Features { get; set; } = new();
    }
}
