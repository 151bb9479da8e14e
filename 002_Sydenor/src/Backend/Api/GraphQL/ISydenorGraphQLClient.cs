/*
 * Sends a SydenorGraphQLRequest asynchronously and yields a result of type T; each call takes a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Api.GraphQL
{
    public interface ISydenorGraphQLClient
    {
        public Task<T> SendAsync<T>(SydenorGraphQLRequest request, CancellationToken cancellationToken);
    }
}
