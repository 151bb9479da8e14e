/*
 * Wraps one HttpRequestMessage with what is needed to send it: the completion option, the caller's
 * cancellation token, an optional token container for the bearer header and an optional callback
 * on the response. SendAsync reads the timeout stored in the message's options and links it with
 * the caller's token. It then tells the two kinds of cancellation apart, so a caller's cancel
 * stays an OperationCanceledException while an expired timer becomes a TimeoutException.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Auth;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// One prepared request. SendAsync adds the bearer token of TokenContainer, sends the request
    /// once and runs ResponseDelegate on the answer.
    /// </summary>
    public class HttpRequestOperation : IHttpRequestOperation
    {
        private readonly HttpCompletionOption completionOption;

        public HttpRequestMessage RequestMessage { get; }

        public CancellationToken CancellationToken { get; }

        public bool IsCancelled => CancellationToken.IsCancellationRequested;

        public Func<HttpResponseMessage, Task> ResponseDelegate { get; set; }

        public IOAuthTokenContainer TokenContainer { get; set; }

        public HttpMethod HttpMethod => RequestMessage.Method;

        public Uri RequestUri => RequestMessage.RequestUri;

        public HttpRequestOperation(HttpRequestMessage request,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            CancellationToken cancellationToken = default)
        {
            // A null request is refused here, since every member reads it.
            RequestMessage = request ?? throw new ArgumentNullException(nameof(request));
            this.completionOption = completionOption;
            CancellationToken = cancellationToken;
        }

        public string GetRequestId() => $"{HttpMethod} {RequestUri}";

        /// <summary>
        /// The function receives the message's live header collection, so it must run before
        /// SendAsync to have an effect.
        /// </summary>
        public bool TryAddHeader(Func<HttpRequestHeaders, bool> addAction) => addAction(RequestMessage.Headers);

        public async Task<HttpResponseMessage> SendAsync(HttpClient httpClient)
        {
            if (TokenContainer != null)
            {
                // The token is fetched anew on every send; an empty token leaves any existing
                // Authorization header unchanged.
                var token = await TokenContainer.GetAccessTokenAsync(CancellationToken).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(token))
                    RequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            // Cancels when the caller's token does or when the timer set below runs out; it is
            // disposed when the method returns.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken);
            var time = RequestMessage.GetTimeout();
            if (time.HasValue)
                timeout.CancelAfter(time.Value);

            HttpResponseMessage response;
            try
            {
                response = await httpClient.SendAsync(RequestMessage, completionOption, timeout.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!CancellationToken.IsCancellationRequested)
            {
                throw new TimeoutException($"{GetRequestId()} timed out after {time}");
            }

            // The callback runs before the response is returned, and the caller still owns the
            // response.
            if (ResponseDelegate != null)
                await ResponseDelegate(response).ConfigureAwait(false);
            return response;
        }
    }
}
