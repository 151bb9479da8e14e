/*
 * Checks which outcomes the retry policy sends again. A thrown HttpRequestException and 5xx
 * answers are retried until the policy's count runs out, and the last response is then returned
 * rather than thrown. A 404 comes back after the first call. Each case counts calls to the send
 * delegate and checks the final status.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class RetryPolicyTests
    {
        [Fact]
        public async Task ServerErrorsAndNetworkErrorsAreRetriedUpToTheLimit()
        {
            var policy = new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(2, 0).Build();
            var calls = 0;
            var response = await policy.SendRequest(_ =>
            {
                calls++;
                // The first call fails at the network level, the second gets 503 and the third
                // gets 200, so three calls show that both kinds of failure were repeated.
                if (calls == 1) throw new HttpRequestException("down");
                return Task.FromResult(new HttpResponseMessage(calls == 2 ? HttpStatusCode.ServiceUnavailable : HttpStatusCode.OK));
            }, CancellationToken.None);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(3, calls);

            calls = 0;
            response = await policy.SendRequest(_ =>
            {
                calls++;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError));
            }, CancellationToken.None);
            // When every try answers 500, the final 500 is handed back and no exception is thrown.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal(3, calls);
        }

        [Fact]
        public async Task ClientErrorsAreNotRetried()
        {
            var policy = new RetryHttpRequestAsyncPolicy.Builder().WithLinearDelay(3, 0).Build();
            var calls = 0;
            var response = await policy.SendRequest(_ =>
            {
                calls++;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            }, CancellationToken.None);
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            // This builder was given 3 and still made a single call, so a 404 is not repeated.
            Assert.Equal(1, calls);
        }
    }
}
