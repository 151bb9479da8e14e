/*
 * Describes the GET request for /app-versions and the shape of its JSON answer: one CdnVersionInfo
 * per platform. Each holds the latest and minimal version strings, an install URL and release
 * notes. JsonPropertyName maps each property to its snake_case key. A platform that is absent from
 * the answer leaves its property null.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Updater.Api
{
    /// <summary>
    /// Fetches the app versions of every platform.
    /// </summary>
    public class AppVersionInfoApiGatewayOperation : BaseApiGatewayOperation<CdnVersionInfoResult>
    {
        public AppVersionInfoApiGatewayOperation() : base(HttpMethod.Get, "/app-versions")
        {
        }
    }

    public class CdnVersionInfoResult
    {
        [JsonPropertyName("windows")] public CdnVersionInfo Windows { get; set; }
        [JsonPropertyName("osx")] public CdnVersionInfo Osx { get; set; }
        [JsonPropertyName("ios")] public CdnVersionInfo IOs { get; set; }
        [JsonPropertyName("tvos")] public CdnVersionInfo TvOs { get; set; }
        [JsonPropertyName("android")] public CdnVersionInfo Android { get; set; }
    }

    public class CdnVersionInfo
    {
        [JsonPropertyName("latest_version")] public string LatestVersion { get; set; }
        [JsonPropertyName("minimal_version")] public string MinimalVersion { get; set; }
        [JsonPropertyName("install_url")] public string InstallUrl { get; set; }
        /// <summary>
        /// Release notes are lists of lines, kept under the string keys the server sends.
        /// </summary>
        [JsonPropertyName("release_notes")] public Dictionary<string, List<string>> ReleaseNotes { get; set; }
    }
}
