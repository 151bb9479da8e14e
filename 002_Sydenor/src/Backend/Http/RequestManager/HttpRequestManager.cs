using System.Net.Http;
using System.Threading.Tasks;
using ArApp.Bff.Client;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IHttpRequestManager : IBffOperationExecutor
    {
        Task<HttpResponseMessage> AddOperation(IAuthApiGatewayOperation operation, QueueId queueId);
        
        Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation, QueueId queueId);

        Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation, QueueId queueId);
    }
    
    /// <summary>
    /// Requests are grouped into queues by kind, so large downloads like videos can be kept apart
    /// from API calls.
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
}
