/*
 * Helpers on HttpRequestMessage used by the request pipeline: a per-request timeout kept in the
 * request's Options under a private key, an Accept header for JSON, and a deep copy for resending.
 * SetTimeout is written when an operation builds its request, and GetTimeout is read when the
 * request is sent. This way the timeout travels with the message and not with the HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    public static class HttpRequestMessageExtensions
    {
        /// <summary>
        /// The key name is the only link between SetTimeout and GetTimeout; a value stored under
        /// another name is never read back.
        /// </summary>
        private static readonly HttpRequestOptionsKey<TimeSpan> TimeoutKey = new HttpRequestOptionsKey<TimeSpan>("Sydenor.Timeout");

        /// <summary>
        /// The request manager cancels the request when this time has passed.
        /// </summary>
        public static void SetTimeout(this HttpRequestMessage request, TimeSpan timeout) => request.Options.Set(TimeoutKey, timeout);

        /// <summary>
        /// Null means SetTimeout was never called for this request, and the sender then starts no
        /// timer of its own.
        /// </summary>
        public static TimeSpan? GetTimeout(this HttpRequestMessage request) =>
            request.Options.TryGetValue(TimeoutKey, out var timeout) ? timeout : null;

        public static void AddRequestMessageHeaderAcceptJson(this HttpRequestMessage request) =>
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        /// <summary>
        /// A request can be sent once only; a retry sends a copy with the same headers, options
        /// and content bytes.
        /// </summary>
        public static async Task<HttpRequestMessage> CloneAsync(this HttpRequestMessage request)
        {
            // Only method, URI and version are copied here; headers, options and content follow
            // below.
            var clone = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };
            foreach (var header in request.Headers)
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            // HttpRequestOptions is also an IDictionary<string, object>, and writing through that
            // view copies every option, the timeout among them, without knowing its typed key.
            foreach (var option in request.Options)
                ((System.Collections.Generic.IDictionary<string, object>)clone.Options)[option.Key] = option.Value;
            if (request.Content != null)
            {
                // The body is buffered so the copy gets its own ByteArrayContent. The content
                // headers, Content-Type included, are copied after it because the new content
                // starts without them.
                var bytes = await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                clone.Content = new ByteArrayContent(bytes);
                foreach (var header in request.Content.Headers)
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return clone;
        }
    }
}
