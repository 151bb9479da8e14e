/*
 * Base class for one typed HTTP call sent through the shared request manager's queue. Subclasses
 * supply the body through GetRequestContentBody and may override ParseResult. SendAsync puts the
 * body in the query string for GET and DELETE or in the content for POST and PUT, sends it with a
 * ten-second timeout, then deserializes the response text. Failures while building, sending or
 * parsing are logged and give default(T) instead of an exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Http;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager
{
    public class HttpDataRequestBase<T>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly TimeSpan OperationTimeOut = TimeSpan.FromSeconds(10);
        
        public const string MediaTypeFormUrlencoded = "application/x-www-form-urlencoded";
        
        /// <summary>
        /// Raw response logging needs both the NLog debug level and the app config Debug flag.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && MPCommon.Config.Debug;

        private readonly IHttpRequestManager requestManager;
        private readonly HttpMethod httpMethod;

        /// <summary>
        /// Reused across calls: a GET or DELETE body replaces the query, and a call with an empty
        /// body keeps whatever query an earlier call set.
        /// </summary>
        private readonly UriBuilder apiUriBuilder;
        private readonly QueueId requestQueueId;
        private readonly string mediaType;

        /// <summary>
        /// POST and PUT need a media type because it becomes the content type of the body; the
        /// request manager is resolved from the Caliburn IoC container, and the constructor throws
        /// if it is missing.
        /// </summary>
        public HttpDataRequestBase(
            HttpMethod httpMethod,
            Uri apiUri,
            QueueId requestQueueId,
            string mediaType = null)
        {
            if (apiUri == null)
            {
                throw new ArgumentNullException(nameof(apiUri));
            }

            if (httpMethod == HttpMethod.Post || httpMethod == HttpMethod.Put)
            {
                if (string.IsNullOrEmpty(mediaType))
                {
                    throw new ArgumentNullException(nameof(mediaType), "Required for http Post and Put.");
                }
            }

            requestManager = IoC.Get<IHttpRequestManager>();
            if (requestManager == null)
            {
                throw new ArgumentNullException(nameof(requestManager));
            }

            this.httpMethod = httpMethod;
            this.mediaType = mediaType;
            apiUriBuilder = new UriBuilder(apiUri);
            this.requestQueueId = requestQueueId;
        }

        public async Task<T> SendAsync(CancellationToken token)
        {
            HttpContent content = null;
            try
            {
                string body = GetRequestContentBody();
                if (!string.IsNullOrEmpty(body))
                {
                    // Example: a GET with the body "a=1&b=2" is sent as the URI followed by
                    // "?a=1&b=2". A body with any other method throws inside this try and yields
                    // default, while an empty body sends no content.
                    if (httpMethod == HttpMethod.Get || httpMethod == HttpMethod.Delete)
                    {
                        apiUriBuilder.Query = body;
                    }
                    else if (httpMethod == HttpMethod.Post || httpMethod == HttpMethod.Put)
                    {
                        // A null encoding makes StringContent use UTF-8.
                        content = new StringContent(body, null, mediaType);
                    }
                    else
                    {
                        throw new InvalidOperationException($"Cannot process HttpMethod: {httpMethod}");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Cannot create API request {Uri}: {Message}", apiUriBuilder.Uri, e.Message);
                return default;
            }

            HttpRequestMessage request = new(httpMethod, apiUriBuilder.Uri) { Content = content };
            request.SetTimeout(OperationTimeOut);
            request.AddRequestMessageHeaderAcceptJson();

            HttpResponseMessage response = null;
            string responseStr;
            try
            {
                response = await requestManager.AddOperation(
                    new HttpRequestOperation(request,
                        cancellationToken: token), requestQueueId);
                // The request is disposed once the queued operation has returned; the catch block
                // disposes it again when sending failed first.
                request?.Dispose();

                responseStr = response.Content != null
                    ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                    : null;

                if (Debug)
                {
                    Log.Debug("API: {RequestId} response: [{StatusCode}] {RawResponse}", GetLogString(),
                        response.StatusCode, StringUtils.SubstringMax(responseStr));
                }

                // The status is read before the response is disposed; a success status with no
                // content returns default, the same as an error status.
                bool isSuccess = response.IsSuccessStatusCode;
                response?.Dispose();
                if (!isSuccess || responseStr == null)
                {
                    return default;
                }
            }
            catch (Exception e)
            {
                if (Debug)
                {
                    Log.Debug(e, "API: {RequestId} failed: {Message}", GetLogString(), e.Message);
                }

                response?.Dispose();
                request?.Dispose();
                return default;
            }

            // Parsing has its own try block so a malformed body is logged at error level; the raw
            // text is logged only when Debug is on.
            try
            {
                return ParseResult(responseStr);
            }
            catch (Exception e)
            {
                Log.Error(e, "API: {RequestId} not a JSON response", GetLogString());
                if (Debug)
                {
                    Log.Debug("API: {RequestId} not a JSON response: {Data}", GetLogString(),
                        StringUtils.SubstringMax(responseStr));
                }

                return default;
            }
        }

        protected virtual T ParseResult(string responseStr)
        {
            // Default parsing uses Newtonsoft; override this for responses that are not plain JSON
            // objects of T.
            return JsonConvert.DeserializeObject<T>(responseStr);
        }

        protected virtual string GetRequestContentBody()
        {
            // Null means no query string and no request content.
            return null;
        }

        private string GetLogString()
        {
            // Uses the builder, so the text includes any query set during SendAsync.
            return $"{httpMethod} {apiUriBuilder}";
        }
    }
}
