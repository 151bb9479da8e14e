/*
 * Probes a URL with a HEAD request queued on the request manager's network-checking queue, and
 * maps the outcome to Success, Fail or Timeout.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking.Services
{
    /// <summary>
    /// A service is reachable when a HEAD request gets any answer below 500 in time.
    /// </summary>
    public class HeadHttpRequestApiCheckingService : IApiCheckingService
    {
        private readonly IHttpRequestManager requestManager;

        public HeadHttpRequestApiCheckingService(IHttpRequestManager requestManager)
        {
            this.requestManager = requestManager;
        }

        public async Task<CheckAttemptResult> CheckAsync(Uri serviceUri, TimeSpan timeout, CancellationToken token = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Head, serviceUri);
            request.SetTimeout(timeout);
            try
            {
                // Only the headers are awaited, and the response is disposed on leaving the block.
                using var response = await requestManager.AddOperation(new HttpRequestOperation(request, HttpCompletionOption.ResponseHeadersRead, token), QueueId.NetworkChecking);
                // Any status under 500 counts as reachable, so 404 or 401 give Success while 503
                // gives Fail.
                return new CheckAttemptResult((int)response.StatusCode < 500 ? CheckAttemptResultType.Success : CheckAttemptResultType.Fail);
            }
            catch (TimeoutException)
            {
                return new CheckAttemptResult(CheckAttemptResultType.Timeout);
            }
            catch (Exception e) when (e is HttpRequestException || (e is OperationCanceledException && !token.IsCancellationRequested))
            {
                return new CheckAttemptResult(CheckAttemptResultType.Fail);
            }
            finally
            {
                request.Dispose();
            }
        }
    }
}
