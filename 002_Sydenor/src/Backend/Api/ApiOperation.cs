/*
 * Base for legacy API calls: a subclass supplies the path, HTTP method, optional parameters and a
 * parser, and SendAsync runs the whole request. One run builds a query string or form body from
 * the parameters, sends through the ApiManager's OAuth or plain client under a retry policy, reads
 * the body, unwraps a {"result": {"error", "data"}} envelope and hands "data" to ParseResult. Each
 * failure stage is logged and either returns default(T) or, with throwOnErrors, raises an
 * ApiException subtype. Result and Error are instance fields written during a run, so concurrent
 * sends on one instance share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Api
{
    using System.Net.Http;
    using Http;
    using Settings;
    using Sydenor.Backend.Http.RequestManager;

    /// <summary>
    /// Subclasses must provide Uri and usually override one of the Parse methods; ApiOperation
    /// below fixes T to bool.
    /// </summary>
    public abstract class ApiOperation<T>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Used when a subclass passes no timeout; applied to each request via SetTimeout.
        /// </summary>
        private static readonly TimeSpan DefaultOperationTimeOut = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Compared as a string against ApiError.Code from the response body, not against the HTTP
        /// status.
        /// </summary>
        private const string NotFoundErrorCode = "404";
        protected readonly ApiManager apiManager;
        public TimeSpan OperationTimeout { get; }
        private IRetryHttpRequestAsyncPolicy RetryRequestPolicy { get; }

        /// <summary>
        /// A null ApiManager is resolved from the IoC container, and a null retry policy becomes
        /// one built with WithConstDelay(1).
        /// </summary>
        protected ApiOperation(TimeSpan operationTimeout, ApiManager apiManager = null, IRetryHttpRequestAsyncPolicy retryRequestPolicy = null)
        {
            this.apiManager = apiManager ?? IoC.Get<ApiManager>();
            OperationTimeout = operationTimeout;
            RetryRequestPolicy = retryRequestPolicy ?? new RetryHttpRequestAsyncPolicy.Builder()
                .WithConstDelay(1).Build();
        }

        protected ApiOperation(ApiManager apiManager = null, IRetryHttpRequestAsyncPolicy retryRequestPolicy = null):this(DefaultOperationTimeOut, apiManager, retryRequestPolicy)
        {
        }

        /// <summary>
        /// Verbose request and response logging needs both NLog debug level and the
        /// DebugApiOperation setting.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugApiOperation;

        protected virtual HttpMethod HttpMethod => HttpMethod.Get;

        /// <summary>
        /// Relative endpoint path; a leading slash is trimmed before it is joined to VTApiUrl.
        /// </summary>
        protected abstract string Uri { get; }
        /// <summary>
        /// Reset to default at the start of each run and set only when parsing succeeds; SendAsync
        /// returns this same value.
        /// </summary>
        public T Result;
        /// <summary>
        /// Reassigned only once the body has been parsed as JSON; a run that fails earlier leaves
        /// the previous run's value in place.
        /// </summary>
        public ApiError Error;

        /// <summary>
        /// The Send overloads go through the OAuth client, the SendRaw overloads through the plain
        /// HttpClient; without a token, ApiManager picks a default for each.
        /// </summary>
        public async Task<T> SendAsync(bool throwOnErrors = false)
        {
            return await SendAsync(CancellationToken.None, throwOnErrors);
        }
        
        public async Task<T> SendAsync(CancellationToken token, bool throwOnErrors = false)
        {
            return await SendAsync(token, true, throwOnErrors);
        }

        public async Task<T> SendRawAsync(bool throwOnErrors = false)
        {
            return await SendRawAsync(CancellationToken.None, throwOnErrors);
        }

        public async Task<T> SendRawAsync(CancellationToken token, bool throwOnErrors = false)
        {
            return await SendAsync(token, false, throwOnErrors);
        }

        /// <summary>
        /// Override to add request parameters; an empty dictionary means no query string and no
        /// body for any method.
        /// </summary>
        protected virtual void SetUpParameters(IDictionary<string, string> p)
        {
        }

        /// <summary>
        /// Dispatches on the shape of "data": a JSON object goes to ParseResultObject, an array to
        /// ParseResultArray, and anything else throws, which SendAsync reports as a wrong response.
        /// </summary>
        protected virtual T ParseResult(object obj)
        {
            if (obj is IDictionary<string, object> jsonObject)
            {
                return ParseResultObject(jsonObject);
            }

            if (obj is IList<object> jsonArray)
            {
                return ParseResultArray(jsonArray);
            }

            throw new NotImplementedException("ParseResult");
        }

        /// <summary>
        /// Default throws; a subclass whose data is an object must override this or ParseResult.
        /// </summary>
        protected virtual T ParseResultObject(IDictionary<string, object> json)
        {
            throw new NotImplementedException("ParseResultObject");
        }

        protected virtual T ParseResultArray(IList<object> json)
        {
            throw new NotImplementedException("ParseResultArray");
        }

        /// <summary>
        /// Returning true only lowers the log level from Warn to Info; the run still returns
        /// default(T) or throws.
        /// </summary>
        protected virtual bool IsErrorIgnored(ApiError error)
        {
            return false;
        }

        /// <summary>
        /// Return a more specific exception for an error code, or null to fall back to a plain
        /// ApiErrorException.
        /// </summary>
        protected virtual ApiErrorException GetSpecificException(ApiError error)
        {
            if (error.Code == NotFoundErrorCode)
            {
                return new ApiNotFoundErrorException(Error);
            }

            return null;
        }

        /// <summary>
        /// useOauth selects both the client and which default cancellation token ApiManager
        /// supplies.
        /// </summary>
        private async Task<T> SendAsync(CancellationToken token, bool useOauth, bool throwOnErrors)
        {
            Result = default;
            // The duration scope is disposed when the method returns, after WithResponse or
            // WithException has recorded the outcome.
            using var scope = apiManager.GetDurationLogScope(Log.ForInfoEvent().Message("Api operation {RequestId} has been done", GetLogString()));
            var httpMethod = HttpMethod;
            // Trimming keeps the path relative: new Uri(base, "/avatars") would replace the base
            // URL's path, while "avatars" resolves against it.
            var uri = Uri.TrimStart('/');
            HttpContent httpContent = null;
            try
            {
                var p = new Dictionary<string, string>();
                SetUpParameters(p);
                if (p.Count > 0)
                {
                    // GET and DELETE carry parameters in the query string built by
                    // HttpUtils.ToQueryString.
                    if ((httpMethod == HttpMethod.Get) || (httpMethod == HttpMethod.Delete))
                    {
                        uri += "?" + HttpUtils.ToQueryString(p);
                    }                        
                    else if ((httpMethod == HttpMethod.Post) || (httpMethod == HttpMethod.Put))
                    {
                        // POST and PUT send a form body with each key and value URL-encoded, e.g.
                        // {a: "1", b: "x y"} gives "a=1&b=x+y".
                        var content = p.Select(i => WebUtility.UrlEncode(i.Key) + "=" +
                                                    WebUtility.UrlEncode(i.Value));
                        httpContent = new StringContent(string.Join("&", content), null,
                            "application/x-www-form-urlencoded");
                    }
                    else
                    {
                        // Any other method cannot carry parameters; the catch below logs this and
                        // returns default(T) unless throwOnErrors rethrows it.
                        throw new InvalidOperationException("Cannot process HttpMethod: " + httpMethod);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures while building parameters, including those thrown by SetUpParameters,
                // end the run before anything is sent.
                Log.Error(exception, "Cannot crate API request {Uri}: {Message}", uri, exception.Message);
                if (throwOnErrors)
                {
                    throw;
                }

                return default(T);
            }
            
            // The request is built outside the try blocks, so exceptions from these lines reach
            // the caller even when throwOnErrors is false.
            var url = new Uri(AppConfig.VTApiUrl, uri);
            var request = new HttpRequestMessage(httpMethod, url) {Content = httpContent};
            request.SetTimeout(OperationTimeout);
            HttpUtils.AddRequestMessageHeaderAcceptJson(request);
            
            string data = null;
            HttpResponseMessage response = null;
            HttpStatusCode responseStatusCode;
            try
            {
                if (Debug)
                {
                    Log.Debug("Requesting API: {RequestId}",GetLogString());
                }
                
                // token can be obtained from multiple sources, processed on what is operation requires
                var cancellationToken = apiManager.ProcessOperationCancellationToken(token, useOauth);
                if (useOauth)
                {
                    var client = apiManager.GetOAuthClient();
                    response = await RetryRequestPolicy.SendRequest(client, request, cancellationToken);
                }
                else
                {
                    var client = apiManager.GetHttpClient();
                    response = await RetryRequestPolicy.SendRequest(client, request, cancellationToken);
                }

                scope?.WithResponse(response);
                
                responseStatusCode = response.StatusCode;
                // The body is read into a string here, then the response is disposed right away.
                data = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                response.Dispose();
                // Only the caller's explicit token is checked here; if it was cancelled while the
                // body was read, the run ends as cancelled.
                token.ThrowIfCancellationRequested();
            }
            catch (OAuth2InvalidClientException exception)
            {
                // C# requires these specific catches to precede the final catch (Exception); both
                // OAuth failures become a plain ApiException with the OAuth exception as inner.
                response?.Dispose();
                scope?.WithException(exception);
                if (throwOnErrors)
                {
                    throw new ApiException("OAuth logout request - wrong client.", exception);
                }

                return default(T);
            }
            catch (OAuth2InvalidGrantException exception)
            {
                response?.Dispose();
                scope?.WithException(exception);
                if (throwOnErrors)
                {
                    throw new ApiException("OAuth logout request.", exception);
                }

                return default(T);
            }
            catch (HttpRequestException exception)
            {
                // Network failures become ApiNetworkException, the only distinct subtype raised by
                // these catches.
                response?.Dispose();
                scope?.WithException(exception);
                if (Debug)
                {
                    Log.Debug(exception, "API: {RequestId} operation network disconnected error: {Message}", GetLogString(), exception.Message);
                }
                if (throwOnErrors)
                {
                    throw new ApiNetworkException(exception.Message, exception);
                }

                return default(T);
            }
            catch (OperationCanceledException exception)
            {
                // Also catches TaskCanceledException, which derives from
                // OperationCanceledException.
                response?.Dispose();
                scope?.WithException(exception);
                if (Debug)
                {
                    Log.Debug(exception, "API: {RequestId} operation canceled", GetLogString());
                }
                
                if(throwOnErrors)
                    throw new ApiException(exception.Message, exception);

                return default(T);
            }
            catch (TimeoutException exception)
            {
                // Timeouts are logged at Warn even without debug logging, unlike cancellations.
                response?.Dispose();
                scope?.WithException(exception);
                Log.Warn(exception, "API: {RequestId} operation timeout", GetLogString());
                if (throwOnErrors)
                {
                    throw new ApiException(exception.Message, exception);
                }

                return default(T);
            }
            catch (Exception exception)
            {
                // Anything else is wrapped with a generic message, keeping the original as the
                // inner exception.
                response?.Dispose();
                scope?.WithException(exception);
                Log.Warn(exception, "API: {RequestId} unknown error: {Message}", GetLogString(), exception.Message);
                if (throwOnErrors)
                {
                    throw new ApiException("Unknown network error.", exception);
                }

                return default(T);
            }

            if (Debug)
            {
                Log.Debug("API: {RequestId} response: [{ResponseStatusCode}] {Data}", GetLogString(), responseStatusCode, StringUtils.SubstringMax(data, 1000));
            }

            IDictionary<string, object> json;
            // Text that is not JSON or has no "result" key throws here and is reported as "Not a
            // JSON response".
            try
            {
                json = JsonUtils.ToDictionary(data);
                json = (IDictionary<string, object>)json["result"];
            }                
            catch (Exception exception)
            {
                Log.Warn(exception, "API: {RequestId} not a JSON response: [{ResponseStatusCode}]", GetLogString(), responseStatusCode);
                if (Debug)
                {
                    Log.Debug("API: {RequestId} not a JSON response: {Data}", GetLogString(), StringUtils.SubstringMax(data, 1000));
                }
                if (throwOnErrors)
                {
                    throw new ApiWrongResponseException("Not a JSON response.", response.StatusCode, data, exception);
                }

                return default(T);
            }

            // An "error" object ends the run even if "data" is present. Example: {"result":
            // {"error": {"code": "404", "message": "x"}}} sets Error and, with throwOnErrors,
            // throws ApiNotFoundErrorException.
            Error = ParseError(JsonConvertor.GetJsonObject(json, "error"));
            if (Error != null)
            {
                if (IsErrorIgnored(Error))
                {
                    Log.Info("API operation returned error: {Message}", Error);
                }
                else
                {
                    Log.Warn("API operation returned unexpected error: {Message} ", Error);
                }
                if (throwOnErrors)
                {
                    throw GetSpecificException(Error) ?? new ApiErrorException(Error);
                }

                return default(T);
            }

            // "data" may have any JSON shape; ParseResult decides what it accepts.
            var resultObj = JsonConvertor.GetValue(json, "data");
            try
            {
                // Assigned only if parsing succeeds, so after a failed parse Result keeps the
                // default set at the start.
                Result = ParseResult(resultObj);
            }                
            catch (Exception exception)
            {
                Log.Error(exception, "API Request: {RequestId} has wrong JSON response: [{Code}]", GetLogString(), responseStatusCode);
                if (Debug)
                {
                    Log.Debug("API Request: {RequestId} has wrong JSON response: {Response}", GetLogString(), StringUtils.SubstringMax(data, 1000));
                }
                if (throwOnErrors)
                {
                    throw new ApiWrongResponseException("Wrong JSON response.", response.StatusCode, data, exception);
                }

                return default(T);
            }

            return Result;
        }

        /// <summary>
        /// No "error" object means success; missing code or message fields become null rather than
        /// failing.
        /// </summary>
        private static ApiError ParseError(IDictionary<string, object> json)
        {
            if(json == null)
                return null;
            
            return new ApiError()
            {
                Code = JsonConvertor.GetString(json, "code", null),
                Message = JsonConvertor.GetString(json, "message", null)
            };
        }

        /// <summary>
        /// Method and relative path, e.g. "GET /avatars", used as the RequestId in log lines.
        /// </summary>
        private string GetLogString()
        {
            return HttpMethod + " " + Uri;
        }
    }

    /// <summary>
    /// For calls that only need success or failure: ParseResult ignores data and returns true, so a
    /// run yields true on success and false on any handled failure. The 30-second timeout and the
    /// default retry policy always apply.
    /// </summary>
    public abstract class ApiOperation : ApiOperation<bool>
    {
        protected ApiOperation(ApiManager apiManager = null) : base(apiManager)
        {
        }

        protected override bool ParseResult(object obj)
        {
            return true;
        }
    }
}
