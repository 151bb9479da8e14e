// Stand-in for UnityEngine.Networking (UnityWebRequest and its asset-bundle download): hands the request on to HttpClient; completion is reported on the player loop.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new();
        CancellationTokenSource cts;
        UnityWebRequestAsyncOperation operation;
        bool aborted;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler) { this.url = url; this.method = method; this.downloadHandler = downloadHandler; }
        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            _ = Task.Run(() => Send(cts.Token));
            return operation;
        }

        async Task Send(CancellationToken ct)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                using var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseContentRead, ct);
                var body = await resp.Content.ReadAsByteArrayAsync(ct);
                responseCode = (long)resp.StatusCode;
                downloadHandler?.Receive(body);
                if (resp.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}"; }
            }
            catch (OperationCanceledException) { result = Result.ConnectionError; error = aborted ? "Request aborted" : "Request timeout"; }
            catch (Exception e) when (e is HttpRequestException or IOException or UriFormatException or InvalidOperationException or NotSupportedException)
            { result = Result.ConnectionError; error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; }
            finally { isDone = true; operation.Complete(); }
        }

        public void Abort() { aborted = true; cts?.Cancel(); }
        /// <summary>
        /// Dispose here only releases the cancellation source, while Unity's Dispose also disposes
        /// the download handler by default and aborts a request that is still running.
        /// </summary>
        public void Dispose() => cts?.Dispose();

        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e) => s == null ? null : System.Web.HttpUtility.UrlDecode(s, e);
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        internal virtual void Receive(byte[] bytes) => data = bytes;
    }
    // Unity's bundle format is the engine's own: a downloaded bundle cannot be read here, so GetContent has none.
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www) => null;
    }
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new(uri, "GET", new DownloadHandlerAssetBundle());
    }
}
