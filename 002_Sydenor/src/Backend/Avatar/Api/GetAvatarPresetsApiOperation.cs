/*
 * Fetches all avatar presets as AllAvatarPresetsData with a GET to /avatars/presets; everything
 * beyond the method, path and optional cancellation token is done by the base operation.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation gets all avatar presets
    /// </summary>
    public class GetAvatarPresetsApiOperation : BaseAuthApiGatewayOperation<AllAvatarPresetsData>
    {
        private const string EndpointPath = "/avatars/presets";

        public GetAvatarPresetsApiOperation(CancellationToken cancellationToken = default) : 
            base(HttpMethod.Get, EndpointPath, cancellationToken)
        {
        }
    }
}
