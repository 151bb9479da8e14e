/*
 * Fetches every avatar part as AllAvatarPartsData with a GET to /avatars/parts. Unlike the other
 * avatar operations here, it passes ResponseContentRead explicitly and its own retry policy built
 * with WithConstDelay(3, 5).
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetAllAvatarPartsApiOperation : BaseAuthApiGatewayOperation<AllAvatarPartsData>
    {
        private const string UriPath = "/avatars/parts";

        public GetAllAvatarPartsApiOperation(CancellationToken cancellationToken = default) :
            base(HttpMethod.Get, UriPath,HttpCompletionOption.ResponseContentRead, retryPolicy: new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(3, 5).Build(), cancellationToken)
        {
        }
    }
}
