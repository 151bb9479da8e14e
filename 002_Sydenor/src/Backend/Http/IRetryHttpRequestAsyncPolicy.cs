/*
 * Retry policy for HTTP sends, accepting a client and request, a request factory or a wrapper.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    public interface IRetryHttpRequestAsyncPolicy
    {
        /// <summary>
        /// HttpRequestManager skips the policy entirely when this is false.
        /// </summary>
        bool IsNeed { get; }
        
        Task<HttpResponseMessage> SendRequest(HttpClient client, HttpRequestMessage request, CancellationToken token);
            
        Task<HttpResponseMessage> SendRequest(System.Func<CancellationToken, Task<HttpResponseMessage>> operation, CancellationToken token);

        Task<HttpResponseMessage> SendRequest(IHttpRequestRetryWrapper requestWrapper, CancellationToken token);
    }
}
