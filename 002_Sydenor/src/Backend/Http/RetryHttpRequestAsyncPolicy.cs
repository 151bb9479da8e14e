/*
 * Resends HTTP requests according to a retry count and a delay plan set up with the nested
 * Builder. All three SendRequest forms end in the loop that takes a function producing one
 * response per attempt: a plain request is cloned for each attempt, and a wrapper supplies its own
 * call. The loop returns the first lasting answer, or the last one once the retries are used up.
 * Each discarded response is disposed before the wait.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Tries a request again after a network error, a timeout or a server error (5xx, 408, 429),
    /// at most the given number of retries. The wait before retry n is the delay (constant) or n
    /// times the delay (linear). Other answers, and cancellation by the caller, end at once.
    /// </summary>
    public class RetryHttpRequestAsyncPolicy : IRetryHttpRequestAsyncPolicy
    {
        private readonly int retries;
        private readonly TimeSpan delay;
        private readonly bool linear;

        private RetryHttpRequestAsyncPolicy(int retries, TimeSpan delay, bool linear)
        {
            this.retries = retries;
            this.delay = delay;
            this.linear = linear;
        }

        /// <summary>
        /// False for a zero or negative count; with such a count the loop returns the first answer
        /// or lets the first exception through.
        /// </summary>
        public bool IsNeed => retries > 0;

        public Task<HttpResponseMessage> SendRequest(HttpClient client, HttpRequestMessage request, CancellationToken token) =>
            SendRequest(async ct =>
            {
                // Each attempt sends a fresh copy, since a message can be sent once only; the
                // original request itself is never sent.
                using var copy = await request.CloneAsync().ConfigureAwait(false);
                return await client.SendAsync(copy, ct).ConfigureAwait(false);
            }, token);

        public Task<HttpResponseMessage> SendRequest(IHttpRequestRetryWrapper requestWrapper, CancellationToken token) =>
            SendRequest(requestWrapper.CallAsync, token);

        public async Task<HttpResponseMessage> SendRequest(Func<CancellationToken, Task<HttpResponseMessage>> operation, CancellationToken token)
        {
            for (var attempt = 0; ; attempt++)
            {
                HttpResponseMessage response = null;
                try
                {
                    response = await operation(token).ConfigureAwait(false);
                    // On the last attempt even a 503 is returned to the caller, not thrown. With
                    // retries set to 2 there are at most three sends.
                    if (attempt >= retries || !IsTransient(response.StatusCode))
                        return response;
                }
                catch (Exception e) when (attempt < retries && !token.IsCancellationRequested &&
                                          (e is HttpRequestException || e is OperationCanceledException))
                {
                }

                // Reached after a transient status or a caught exception. Other exception types
                // leave the loop at once, as does any exception on the last attempt or after the
                // caller cancelled.
                response?.Dispose();
                // Example with a 2 s delay and three retries: linear waits 2, 4 and 6 s, constant
                // waits 2, 2 and 2 s. A caller's cancel during the wait throws
                // TaskCanceledException.
                await Task.Delay(linear ? delay * (attempt + 1) : delay, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Any 5xx, 408 or 429 counts as transient; every other status is final.
        /// </summary>
        private static bool IsTransient(HttpStatusCode status) =>
            (int)status >= 500 || status == HttpStatusCode.RequestTimeout || status == HttpStatusCode.TooManyRequests;

        /// <summary>
        /// Without a With call, the built policy has zero retries and zero delay.
        /// </summary>
        public class Builder
        {
            private int retries;
            private TimeSpan delay;
            private bool linear;

            public Builder WithConstDelay(int maxRetryCount, double delayInSeconds = 1)
            {
                retries = maxRetryCount;
                delay = TimeSpan.FromSeconds(delayInSeconds);
                linear = false;
                return this;
            }

            public Builder WithLinearDelay(int maxRetryCount, double delayInSeconds = 1)
            {
                // Sets count and delay, then switches to linear; a later WithConstDelay call
                // switches back to constant.
                WithConstDelay(maxRetryCount, delayInSeconds);
                linear = true;
                return this;
            }

            public RetryHttpRequestAsyncPolicy Build() => new RetryHttpRequestAsyncPolicy(retries, delay, linear);
        }
    }
}
