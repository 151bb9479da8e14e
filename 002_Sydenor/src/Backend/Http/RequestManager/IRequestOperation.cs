/*
 * Cancellation token and cancelled state shared by request operations.
 */
using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IRequestOperation
    {
        CancellationToken CancellationToken { get; }

        bool IsCancelled { get; }
    }
}
