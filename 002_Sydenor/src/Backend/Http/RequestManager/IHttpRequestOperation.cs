using System;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Auth;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IHttpRequestOperation : IRequestOperation
    {
        /// <summary>
        /// This runs on the response before the result is returned.
        /// </summary>
        Func<HttpResponseMessage, Task> ResponseDelegate { get; set; }

        Task<HttpResponseMessage> SendAsync(HttpClient httpClient);

        HttpMethod HttpMethod { get; }

        HttpRequestMessage RequestMessage { get; }

        Uri RequestUri { get; }

        string GetRequestId();

        /// <summary>
        /// Only this interface encapsulate BffCommon.Http.HttpRequestHeaders class for avoiding dependency bound,
        /// but we need call this method in Authorization Handler, where we cannot use custom interface for cast 
        /// the type, however library method expect.
        /// </summary>
        bool TryAddHeader(System.Func<System.Net.Http.Headers.HttpRequestHeaders, bool> addAction);

        /// <summary>
        /// Authorization reads this container when it adds the token header.
        /// </summary>
        IOAuthTokenContainer TokenContainer { get; set; }
    }
}
