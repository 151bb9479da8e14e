// Stand-in for UnityEngine.Networking (UnityWebRequest, download/upload handlers): hands the request on to HttpClient; completion is reported on the player loop.
using System;
using System.Collections.Generic;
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
        public override float progress => webRequest?.downloadProgress ?? 0;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
        static readonly HttpClient client = new();
        readonly Dictionary<string, string> requestHeaders = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource cts;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) => this.url = url;
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri) { }

        public string url { get; set; }
        public Uri uri { get => new(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public float downloadProgress { get; private set; } = -1;
        public float uploadProgress { get; private set; } = -1;
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public CertificateHandler certificateHandler { get; set; }

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            downloadProgress = 0; uploadProgress = 0;
            _ = Task.Run(() => Send(cts.Token));
            return operation;
        }

        async Task Send(CancellationToken ct)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in requestHeaders)
                {
                    if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value) || msg.Content == null) continue;
                    msg.Content.Headers.Remove(h.Key); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                uploadProgress = 1; uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
                using var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseContentRead, ct);
                var body = await resp.Content.ReadAsByteArrayAsync(ct);
                responseCode = (long)resp.StatusCode;
                responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in resp.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                foreach (var h in resp.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                downloadedBytes = (ulong)body.Length; downloadProgress = 1;
                downloadHandler?.Receive(body);
                if (resp.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}"; }
                if (result == Result.Success && downloadHandler?.error is { } e) { result = Result.DataProcessingError; error = e; }
            }
            catch (OperationCanceledException) { result = Result.ConnectionError; error = aborted ? "Request aborted" : "Request timeout"; }
            catch (Exception e) when (e is HttpRequestException or IOException or UriFormatException or InvalidOperationException or NotSupportedException)
            { result = Result.ConnectionError; error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; }
            finally { isDone = true; operation.Complete(); }
        }

        bool aborted;
        public void Abort() { aborted = true; cts?.Cancel(); }
        public void Dispose()
        {
            cts?.Dispose();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
        public static UnityWebRequest Delete(string uri) => new(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Post(string uri, string postData, string contentType) => new(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
        public static UnityWebRequest PostWwwForm(string uri, string form) => new(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(form ?? "")) { contentType = "application/x-www-form-urlencoded" });
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = string.Join("&", System.Linq.Enumerable.Select(formFields, p => EscapeURL(p.Key) + "=" + EscapeURL(p.Value)));
            return PostWwwForm(uri, body);
        }
        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e) => s == null ? null : System.Web.HttpUtility.UrlDecode(s, e);
        public static string EscapeURL(string s, Encoding e) => s == null ? null : System.Web.HttpUtility.UrlEncode(s, e);
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] received;
        public bool isDone { get; private set; }
        public string error { get; protected set; }
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => received;
        protected virtual string GetText() => received == null ? null : Encoding.UTF8.GetString(received);
        internal virtual void Receive(byte[] bytes) { received = bytes; isDone = true; }
        public virtual void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) => this.path = path;
        public DownloadHandlerFile(string path, bool append) => this.path = path;
        internal override void Receive(byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, bytes);
            base.Receive(bytes);
        }
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
        protected override string GetText() => throw new NotSupportedException("String access is not supported");
    }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }
        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { }
        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            var t = new Texture2D(2, 2);
            if (t.LoadImage(bytes)) texture = t; else error = "Failed to decode the image";
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }
    // Unity's bundle format is the engine's own: a bundle cannot be read here, so GetContent has none.
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public AssetBundle assetBundle => null;
        public static AssetBundle GetContent(UnityWebRequest www) => null;
    }
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, 0), null);
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) => GetAssetBundle(uri);
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
        public float progress => 1;
        public virtual void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => payload = data;
    }
}
