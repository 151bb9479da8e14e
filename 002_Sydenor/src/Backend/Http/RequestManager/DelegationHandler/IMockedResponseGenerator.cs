/*
 * Decides for each request whether to answer it with a generated response instead of sending it.
 */
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler
{
    public interface IMockedResponseGenerator
    {
        bool ShouldMockRequest(HttpRequestMessage request);
        
        HttpResponseMessage GenerateResponse(HttpRequestMessage request);
    }
}
