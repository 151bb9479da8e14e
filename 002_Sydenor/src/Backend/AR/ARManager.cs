using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.AR;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.AR
{
    /// <summary>
    /// Keeps the routes' AR files (JSON) and the models they name in a cache folder: a file is
    /// downloaded once per route and AR version, and the oldest files go once there are more than
    /// MaxCachedArFiles.
    /// </summary>
    public class ARManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private const int MaxCachedArFiles = 30;
        private const string ArFileExtension = ".ar.json";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true
        };

        private readonly IHttpClientFactory httpClientFactory;
        private HttpClient httpClient;

        private static string CacheDir => Path.Combine(AppConfig.DataDir, "ar");
        private static string ModelsDir => Path.Combine(CacheDir, "models");

        public ARManager(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        public void Init()
        {
            Directory.CreateDirectory(ModelsDir);
        }

        public Task<string> GetARFileAsync(RouteDetail route, CancellationToken ct) => GetARFileAsync(route, false, ct);

        /// <summary>
        /// The local path of the route's AR file, downloaded first when missing; null for a route
        /// without AR. A route-creator preview is never cached, so each preview gets the file anew.
        /// </summary>
        public async Task<string> GetARFileAsync(RouteDetail route, bool isRouteCreatorPreview, CancellationToken ct)
        {
            if (route == null || !route.IsAr) return null;
            var path = Path.Combine(CacheDir, $"{(isRouteCreatorPreview ? "preview_" : "")}{route.Id}_{route.ArProperties.ArVersion}{ArFileExtension}");
            if (isRouteCreatorPreview || !File.Exists(path))
            {
                await DownloadAsync(route.ArProperties.ArFileUrl, path, ct);
            }
            File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
            return path;
        }

        public async Task<ARData> LoadARData(string path, CancellationToken ct)
        {
            await using var stream = File.OpenRead(path);
            return await JsonSerializer.DeserializeAsync<ARData>(stream, JsonOptions, ct);
        }

        public void RemoveArFile(int routeId)
        {
            foreach (var file in ArFiles().Where(f => Path.GetFileName(f).StartsWith($"{routeId}_") || Path.GetFileName(f).StartsWith($"preview_{routeId}_")))
            {
                File.Delete(file);
            }
        }

        public void ClearCacheByCapacity()
        {
            foreach (var file in ArFiles().OrderByDescending(File.GetLastAccessTimeUtc).Skip(MaxCachedArFiles))
            {
                Log.Info("Removing cached AR file {Path}", file);
                File.Delete(file);
            }
        }

        public void ClearCachedData()
        {
            if (Directory.Exists(CacheDir)) Directory.Delete(CacheDir, true);
            Init();
        }

        /// <summary> Where the model at this URL is kept; null when the object names none. </summary>
        public string GetCustomModelFilePath(string url) =>
            string.IsNullOrEmpty(url) ? null : Path.Combine(ModelsDir, Hash(url) + Path.GetExtension(new Uri(url).AbsolutePath));

        public async Task<string> GetChunkSegmentFileAsync(string url, CancellationToken ct)
        {
            var path = GetCustomModelFilePath(url);
            if (path != null && !File.Exists(path)) await DownloadAsync(url, path, ct);
            return path;
        }

        private string[] ArFiles() => Directory.Exists(CacheDir) ? Directory.GetFiles(CacheDir, "*" + ArFileExtension) : Array.Empty<string>();

        /// <summary> Writes to a temporary file first, so a broken download never looks cached. </summary>
        private async Task DownloadAsync(string url, string path, CancellationToken ct)
        {
            httpClient ??= httpClientFactory.Create();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".part";
            using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                response.EnsureSuccessStatusCode();
                await using var file = File.Create(tmp);
                await response.Content.CopyToAsync(file, ct);
            }
            File.Move(tmp, path, true);
        }

        private static string Hash(string text) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }
}
