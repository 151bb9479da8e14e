/*
 * Base classes for API calls. An operation collects its method, URI, query, body factory, headers
 * and options, and CreateOperation turns them into an HttpRequestOperation for the request
 * manager. SendAsync hands the operation to the manager, validates the response through the
 * validation handler, records ETag and size, and parses the body. Subclasses pick the target: the
 * gateway with or without the user's token, or a CDN file with no JSON Accept header.
 * AppendQueryParam and the body setters must run before the request is built, since
 * CreateOperation reads the fields at that moment.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager.ContentSetup;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// One API call: builds its request, lets the request manager send it, checks the answer with
    /// the validation handler and parses the body (JSON, property names in any case) into T.
    /// </summary>
    public abstract class BaseHttpApiOperation<T> : IHttpApiOperation
    {
        /// <summary>
        /// Shared by all operations; case-insensitive names let a body with camelCase keys fill
        /// PascalCase properties.
        /// </summary>
        private static readonly JsonSerializerOptions DefaultJsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly HttpMethod method;
        /// <summary>
        /// Not readonly because AppendQueryParam rebuilds it with each added parameter.
        /// </summary>
        private Uri uri;
        private readonly HttpCompletionOption completionOption;
        private CancellationToken cancellationToken;
        /// <summary>
        /// A factory rather than a ready HttpContent, so each CreateOperation call gets new
        /// content; null means a request without a body.
        /// </summary>
        private Func<HttpContent> contentFactory;
        private int? timeZoneOffset;

        /// <summary>
        /// Filled by subclasses and applied only where a CreateOperation override calls
        /// AddAllHeaders; the base CreateOperation does not call it.
        /// </summary>
        protected readonly List<Action<HttpRequestHeaders>> headersAddActions = new List<Action<HttpRequestHeaders>>();

        protected HttpOperationValidationHandlerBuilder ValidationHandlerBuilder { get; } = new HttpOperationValidationHandlerBuilder();

        /// <summary>
        /// Stored in each built request with SetTimeout and enforced when HttpRequestOperation
        /// sends it.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        public bool AcceptJsonAsResponse { get; set; } = true;

        public IRetryHttpRequestAsyncPolicy RetryPolicy { get; }

        /// <summary>
        /// ETag and size of the last answer.
        /// </summary>
        public ApiOperationResponseMetadata ResponseMetadata { get; private set; }

        protected BaseHttpApiOperation(HttpMethod method, Uri baseUri, string endpointPath,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken ct = default)
            : this(method, Combine(baseUri, endpointPath), completionOption, retryPolicy, ct)
        {
        }

        protected BaseHttpApiOperation(HttpMethod method, Uri uri,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken ct = default)
        {
            this.method = method;
            this.uri = uri;
            this.completionOption = completionOption;
            RetryPolicy = retryPolicy;
            cancellationToken = ct;
        }

        private static Uri Combine(Uri baseUri, string path) =>
            string.IsNullOrEmpty(path) ? baseUri : new Uri(baseUri.ToString().TrimEnd('/') + "/" + path.TrimStart('/'));

        public string GetRequestId() => $"{method} {uri}";

        /// <summary>
        /// Adds name=value to the query, both escaped and the value in the invariant culture; a
        /// null value is left out.
        /// </summary>
        protected void AppendQueryParam(string name, object value)
        {
            if (value == null)
            {
                return;
            }

            var builder = new UriBuilder(uri);
            // The invariant culture keeps numbers the same on every machine, so 1.5 is sent as 1.5
            // and never as 1,5.
            var pair = Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            builder.Query = string.IsNullOrEmpty(builder.Query) ? pair : builder.Query.TrimStart('?') + "&" + pair;
            uri = builder.Uri;
        }

        public void SetCancellationToken(CancellationToken ct) => cancellationToken = ct;

        public void SetTimeZoneOffset(int? zone) => timeZoneOffset = zone;

        /// <summary>
        /// Null options mean the serializer's defaults, with property names as they are in the C#
        /// type.
        /// </summary>
        protected void SetJsonBody(object data, JsonSerializerOptions options = null) =>
            SetJsonPayloadBody(JsonSerializer.Serialize(data, options));

        /// <summary>
        /// json is sent as it is.
        /// </summary>
        protected void SetJsonPayloadBody(string json) =>
            contentFactory = () => new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json");

        protected void SetFormBody(IDictionary<string, string> fields) =>
            contentFactory = () => new FormUrlEncodedContent(fields);

        protected void SetMultipartFormDataBody(MultipartFormDataContentSetup setup) => contentFactory = setup.CreateHttpContent;

        protected void SetByteArrayBody(OperationByteArrayContentSetup setup) => contentFactory = setup.CreateHttpContent;

        public virtual IHttpRequestOperation CreateOperation()
        {
            // The body factory runs here, so every built request has its own content object.
            var request = new HttpRequestMessage(method, uri) { Content = contentFactory?.Invoke() };
            request.SetTimeout(Timeout);
            if (AcceptJsonAsResponse)
                request.AddRequestMessageHeaderAcceptJson();
            if (timeZoneOffset.HasValue)
                request.Headers.TryAddWithoutValidation("X-Time-Zone-Offset", timeZoneOffset.Value.ToString());
            // The operation's cancellation token goes with the request so the sender can tell a
            // caller's cancel from its own timeout.
            return new HttpRequestOperation(request, completionOption, cancellationToken);
        }

        protected void AddAllHeaders(IHttpRequestOperation operation)
        {
            // TryAddHeader expects a function returning bool, so each queued action is wrapped and
            // always reports true.
            foreach (var action in headersAddActions)
                operation.TryAddHeader(h =>
                {
                    action(h);
                    return true;
                });
        }

        public virtual Task<T> SendAsync(IHttpRequestManager requestManager, QueueId queueId) =>
            SendAsync(() => requestManager.AddOperation(this, queueId));

        protected async Task<T> SendAsync(Func<Task<HttpResponseMessage>> send)
        {
            // The response is disposed when this method returns, so parsing must finish inside it.
            using var response = await send().ConfigureAwait(false);
            // A failing status throws here, before metadata is recorded or the body is read;
            // ResponseMetadata then keeps the value from the previous call.
            await ValidationHandlerBuilder.ValidateResponseAsync(response, cancellationToken).ConfigureAwait(false);
            // ETag.Tag keeps the quotes from the header. ContentSize is null when the answer has
            // no Content-Length.
            ResponseMetadata = new ApiOperationResponseMetadata { ETag = response?.Headers.ETag?.Tag, ContentSize = response?.Content?.Headers.ContentLength };
            return await ParseResponseAsync(response).ConfigureAwait(false);
        }

        protected virtual async Task<T> ParseResponseAsync(HttpResponseMessage response)
        {
            // A missing body is passed on as null and parses to default.
            var body = response?.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return ParseResponseData(body);
        }

        protected virtual T ParseResponseData(string jsonData)
        {
            // For string the body is returned as it came, so plain text or raw JSON can be read
            // without deserializing.
            if (typeof(T) == typeof(string))
                return (T)(object)jsonData;
            // An empty or blank body gives default(T), which is null for classes and 0 for int.
            // Malformed JSON makes the serializer throw JsonException.
            return string.IsNullOrWhiteSpace(jsonData) ? default : JsonSerializer.Deserialize<T>(jsonData, DefaultJsonOptions);
        }
    }

    /// <summary>
    /// A call to the back end gateway, without a user token.
    /// </summary>
    public abstract class BaseApiGatewayOperation<T> : BaseHttpApiOperation<T>
    {
        /// <summary>
        /// The endpoint path is joined to AppConfig.BffApiUrl by Combine.
        /// </summary>
        protected BaseApiGatewayOperation(HttpMethod method, string endpointPath,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default)
            : base(method, Settings.AppConfig.BffApiUrl, endpointPath, completionOption, retryPolicy, cancellationToken)
        {
        }
    }

    /// <summary>
    /// A call to the back end gateway with the user's token.
    /// </summary>
    public abstract class BaseAuthApiGatewayOperation<T> : BaseAuthBffApiOperation<T>
    {
        protected BaseAuthApiGatewayOperation(HttpMethod method, string endpointPath,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default)
            : base(method, endpointPath, completionOption, retryPolicy, cancellationToken)
        {
        }

        protected BaseAuthApiGatewayOperation(HttpMethod method, string endpointPath, CancellationToken cancellationToken = default)
            : base(method, endpointPath, cancellationToken)
        {
        }
    }

    /// <summary>
    /// A file from the content delivery network.
    /// </summary>
    public abstract class BaseCdnOperation<T> : BaseHttpApiOperation<T>
    {
        protected BaseCdnOperation(Uri uri, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken ct = default)
            : base(HttpMethod.Get, uri, completionOption, retryPolicy, ct)
        {
            // Set here, before any CreateOperation call reads it, so CDN requests carry no Accept:
            // application/json.
            AcceptJsonAsResponse = false;
        }

        public override IHttpRequestOperation CreateOperation()
        {
            var operation = base.CreateOperation();
            // CDN requests get the queued headers but no token container.
            AddAllHeaders(operation);
            return operation;
        }
    }
}
