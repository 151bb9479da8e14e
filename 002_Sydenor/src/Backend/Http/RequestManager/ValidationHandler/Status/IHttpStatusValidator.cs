/*
 * Checks a response asynchronously, and exposes an optional HTTP status it is tied to and an
 * integer Order.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status
{
    public interface IHttpStatusValidator
    {
        HttpStatusCode? Status { get; }

        int Order { get; }

        Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default);
    }
}
