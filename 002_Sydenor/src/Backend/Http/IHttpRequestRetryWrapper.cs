using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    public interface IHttpRequestRetryWrapper
    {
        /// <summary>
        /// This is a strucuture/proxy/wrapper over any action we would need to wrapper for make retry. 
        /// Only ones rule is that method should be marked with 'Async' 
        /// because we want to create Task instantly instead of wait completion opened Task.
        /// /// </summary>
        Task<HttpResponseMessage> CallAsync(CancellationToken ct);
    }
}
