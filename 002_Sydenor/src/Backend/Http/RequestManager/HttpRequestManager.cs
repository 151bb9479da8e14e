/*
 * Sends HTTP requests through queues, each limited by a SemaphoreSlim sized from a fixed table,
 * using one shared HttpClient created on first use. Gateway operations that need auth get token,
 * language and time zone, then follow the plain API path, which either sends once or hands a
 * request factory to the retry policy. Every path ends in the IHttpRequestOperation overload, the
 * only place that waits for a slot and sends.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Http;
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IHttpRequestManager : IBffOperationExecutor
    {
        Task<HttpResponseMessage> AddOperation(IAuthApiGatewayOperation operation, QueueId queueId);
        
        Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation, QueueId queueId);

        Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation, QueueId queueId);
    }
    
    /// <summary>
    /// Every member has an entry in ParallelRequests, so the queue lookup finds a semaphore for
    /// each.
    /// </summary>
    public enum QueueId
    {
        Main = 0,
        Videos,
        Activities,
        Models,
        Panoramas,
        ServiceRequests,
        NetworkChecking
    }

    /// <summary>
    /// Sends the app's requests. Each queue lets only a few requests run at once, so that big
    /// downloads do not hold up API calls. Calls with a user token get the token, the language
    /// and the time zone offset; an operation with a retry policy gets a fresh request each try.
    /// </summary>
    public class HttpRequestManager : IHttpRequestManager
    {
        /// <summary>
        /// Maximum concurrent sends per queue; Activities and NetworkChecking allow only one
        /// request at a time.
        /// </summary>
        private static readonly Dictionary<QueueId, int> ParallelRequests = new Dictionary<QueueId, int>
        {
            { QueueId.Main, 6 }, { QueueId.Videos, 2 }, { QueueId.Activities, 1 }, { QueueId.Models, 2 },
            { QueueId.Panoramas, 2 }, { QueueId.ServiceRequests, 4 }, { QueueId.NetworkChecking, 1 }
        };

        private readonly Dictionary<QueueId, SemaphoreSlim> queues = new Dictionary<QueueId, SemaphoreSlim>();
        private readonly IOAuthTokenContainer tokenContainer;
        private readonly Lazy<HttpClient> client;

        public HttpRequestManager(IHttpClientFactory httpClientFactory, IOAuthTokenProvider tokenContainer)
        {
            this.tokenContainer = tokenContainer;
            // Lazy's default thread-safe mode yields one client even if several queues send for
            // the first time at once.
            client = new Lazy<HttpClient>(() => httpClientFactory.CreateWithUA());
            foreach (var queue in ParallelRequests)
                queues[queue.Key] = new SemaphoreSlim(queue.Value);
        }

        public Task<HttpResponseMessage> AddOperation(IAuthApiGatewayOperation operation, QueueId queueId)
        {
            operation.SetAuthHttpOperation(tokenContainer);
            operation.SetLangHeader(I18n.Instance.Lang);
            // Local UTC offset in whole minutes, for example 120 at UTC+2 or -330 at UTC-5:30.
            operation.SetTimeZoneOffset((int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes);
            // The cast selects the IHttpApiOperation overload; without it the call would bind to
            // this method again and recurse.
            return AddOperation((IHttpApiOperation)operation, queueId);
        }

        public Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation, QueueId queueId)
        {
            // The first request is built up front so that its token also cancels the retry loop.
            var first = operation.CreateOperation();
            if (operation.RetryPolicy == null || !operation.RetryPolicy.IsNeed)
                return AddOperation(first, queueId);

            // The first attempt reuses the prepared request; clearing next makes each later
            // attempt build a new one, since an HttpRequestMessage can be sent only once.
            var next = first;
            return operation.RetryPolicy.SendRequest(ct =>
            {
                var requestOperation = next ?? operation.CreateOperation();
                next = null;
                return AddOperation(requestOperation, queueId);
            }, first.CancellationToken);
        }

        /// <summary>
        /// A back end client's call, with the user's token and language. A refused token is
        /// invalidated and the call is sent once more with a fresh one.
        /// </summary>
        public async Task<HttpResponseMessage> ExecuteBffOperationAsync(HttpRequestMessage request, CancellationToken ct)
        {
            request.Headers.AcceptLanguage.TryParseAdd(I18n.Instance.Lang);
            // The copy is taken before the first send because a request that has been sent cannot
            // be sent again.
            var retry = await request.CloneAsync().ConfigureAwait(false);
            var response = await AddOperation(new HttpRequestOperation(request, cancellationToken: ct) { TokenContainer = tokenContainer }, QueueId.Main).ConfigureAwait(false);
            // Any status except 401, or no token container to refresh, ends here, and the unused
            // copy is disposed.
            if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized || tokenContainer == null)
            {
                retry.Dispose();
                return response;
            }

            // The refused response is dropped and the token invalidated; the copy is then sent
            // once, and its result is returned whatever its status, so a second 401 is not
            // retried.
            response.Dispose();
            tokenContainer.InvalidateGrantToken();
            return await AddOperation(new HttpRequestOperation(retry, cancellationToken: ct) { TokenContainer = tokenContainer }, QueueId.Main).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation, QueueId queueId)
        {
            var queue = queues[queueId];
            // The wait sits outside the try, so a cancellation thrown here never releases a slot
            // it did not take.
            await queue.WaitAsync(operation.CancellationToken).ConfigureAwait(false);
            try
            {
                // Cancellation is checked again once the slot is granted; throwing here still
                // frees the slot through finally.
                operation.CancellationToken.ThrowIfCancellationRequested();
                return await operation.SendAsync(client.Value).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, failure or cancellation, so a failed send never keeps its slot.
                queue.Release();
            }
        }
    }
}
