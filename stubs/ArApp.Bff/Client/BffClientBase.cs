// Stand-in for the maker's BFF client library (request plumbing): builds each call's HTTP request to
// BffUrlHost, sends it through the app's IBffOperationExecutor and reads the answer with the options' functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;

namespace ArApp.Bff.Client
{
    internal abstract class BffClientBase
    {
        private readonly IBffOperationExecutor executor;
        private readonly BffClientOptions options;

        protected BffClientBase(IBffOperationExecutor executor, BffClientOptions options)
        {
            this.executor = executor ?? throw new ArgumentNullException(nameof(executor));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        protected static string Seg(object value) => Uri.EscapeDataString(Format(value));

        protected Task<T> Get<T>(string path, CancellationToken ct, object query = null, [CallerMemberName] string call = null) =>
            Send<T>(HttpMethod.Get, path, null, ct, query, call);

        protected Task<T> Post<T>(string path, object body, CancellationToken ct, object query = null, [CallerMemberName] string call = null) =>
            Send<T>(HttpMethod.Post, path, body, ct, query, call);

        protected Task Post(string path, object body, CancellationToken ct, object query = null, [CallerMemberName] string call = null) =>
            Send<object>(HttpMethod.Post, path, body, ct, query, call, false);

        protected Task Put(string path, object body, CancellationToken ct, [CallerMemberName] string call = null) =>
            Send<object>(HttpMethod.Put, path, body, ct, null, call, false);

        protected Task<T> Delete<T>(string path, CancellationToken ct, [CallerMemberName] string call = null) =>
            Send<T>(HttpMethod.Delete, path, null, ct, null, call);

        protected Task Delete(string path, CancellationToken ct, [CallerMemberName] string call = null) =>
            Send<object>(HttpMethod.Delete, path, null, ct, null, call, false);

        protected Task<BffResponse<T>> GetWithMetadata<T>(string path, CancellationToken ct, [CallerMemberName] string call = null) =>
            Send<BffResponse<T>>(HttpMethod.Get, path, null, ct, null, call);

        protected async Task<T> Send<T>(HttpMethod method, string path, object body, CancellationToken ct, object query,
            string call, bool readResult = true)
        {
            var request = new HttpRequestMessage(method, BuildUri(path, query));
            if (body != null)
            {
                request.Content = body as HttpContent
                    ?? new StringContent(body as RawJson != null ? ((RawJson)body).Json : options.SerializationFunc(body),
                        Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response;
            try
            {
                response = await executor.ExecuteBffOperationAsync(request, ct).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                options.Logger?.Error($"{call}: {method} {request.RequestUri} failed", e);
                throw new BffException($"BFF call {call} failed: {e.Message}", e);
            }

            using (response)
            {
                options.Logger?.Info($"{call}: {method} {request.RequestUri} -> {(int)response.StatusCode}");
                if (!response.IsSuccessStatusCode)
                {
                    throw await CreateApiException(response, call).ConfigureAwait(false);
                }

                if (!readResult)
                {
                    return default;
                }

                try
                {
                    return await Read<T>(response).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    options.Logger?.Error($"{call}: reading the answer failed", e);
                    throw new BffException($"BFF call {call} returned an unreadable answer: {e.Message}", e);
                }
            }
        }

        private async Task<T> Read<T>(HttpResponseMessage response)
        {
            if (typeof(T) == typeof(string))
            {
                return (T)(object)await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            var isWrapped = typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(BffResponse<>);
            var dataType = isWrapped ? typeof(T).GetGenericArguments()[0] : typeof(T);
            var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            object data = null;
            if (bytes.Length > 0)
            {
                using var stream = new MemoryStream(bytes);
                data = options.DeserializationFunc(stream, dataType);
            }

            if (!isWrapped)
            {
                return data == null ? default : (T)data;
            }

            var wrapper = Activator.CreateInstance(typeof(T));
            typeof(T).GetProperty(nameof(BffResponse<object>.Data)).SetValue(wrapper, data);
            typeof(T).GetProperty(nameof(BffResponse<object>.ResponseMetadata)).SetValue(wrapper, new BffResponseMetadata
            {
                ETag = response.Headers.ETag?.Tag,
                ContentLength = bytes.Length,
                LastModified = response.Content.Headers.LastModified
            });
            return (T)wrapper;
        }

        private async Task<BffApiException> CreateApiException(HttpResponseMessage response, string call)
        {
            var content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var message = $"BFF call {call} answered {(int)response.StatusCode} {response.ReasonPhrase}";
            BffApiError error = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(content))
                {
                    using var stream = new MemoryStream(Encoding.UTF8.GetBytes(content));
                    error = options.DeserializationFunc(stream, typeof(BffApiError)) as BffApiError;
                }
            }
            catch (Exception)
            {
                // Not an error body: the plain API exception below carries the raw content.
            }

            options.Logger?.Info($"{message}: {content}");
            return error != null && (error.Code != null || error.Message != null)
                ? new BffApiErrorException(message, response.StatusCode, content, error)
                : new BffApiException(message, response.StatusCode, content);
        }

        private Uri BuildUri(string path, object query)
        {
            var sb = new StringBuilder(options.BffUrlHost.TrimEnd('/')).Append('/').Append(path.TrimStart('/'));
            var separator = '?';
            foreach (var (key, value) in QueryPairs(query))
            {
                if (value == null)
                {
                    continue;
                }

                sb.Append(separator).Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(Format(value)));
                separator = '&';
            }

            return new Uri(sb.ToString());
        }

        private static IEnumerable<(string, object)> QueryPairs(object query)
        {
            switch (query)
            {
                case null:
                    return Enumerable.Empty<(string, object)>();
                case IEnumerable<KeyValuePair<string, string>> pairs:
                    return pairs.Select(p => (p.Key, (object)p.Value));
                default:
                    return query.GetType().GetProperties().Select(p => (p.Name, p.GetValue(query)));
            }
        }

        private static string Format(object value) => value switch
        {
            null => string.Empty,
            string s => s,
            bool b => b ? "true" : "false",
            DateTime d => d.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            Enum e => e.ToString(),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            IEnumerable items => string.Join(",", items.Cast<object>().Select(Format)),
            _ => value.ToString()
        };
    }

    /// <summary>A request body that is already JSON text.</summary>
    internal sealed class RawJson
    {
        public RawJson(string json) => Json = json;
        public string Json { get; }
    }
}
