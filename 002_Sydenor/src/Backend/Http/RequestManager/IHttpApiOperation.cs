/*
 * API operation that builds the request to send; HttpRequestManager may call CreateOperation again
 * for each retry.
 */
using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IHttpApiOperation
    {
        IRetryHttpRequestAsyncPolicy RetryPolicy { get; }

        string GetRequestId();

        void SetCancellationToken(CancellationToken ct);

        IHttpRequestOperation CreateOperation();
    }
}
