/*
 * Checks an HTTP response asynchronously, with optional cancellation.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler
{
    public interface IHttpOperationValidationHandler
    {
        Task ValidateResponseAsync(HttpResponseMessage response, CancellationToken ct = default);
    }
}
