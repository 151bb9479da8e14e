/*
 * Supplies the DelegatingHandler for a given request queue.
 */
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler
{
    public interface IDelegationHandlerProvider
    {
        DelegatingHandler HandlerForRequestQueue(QueueId queue);
    }
}
