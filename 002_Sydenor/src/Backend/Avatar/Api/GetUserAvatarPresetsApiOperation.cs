/*
 * Fetches the presets available to the user as UserAvatarPresetsData with a GET to
 * /avatars/presets/available, a path beneath the /avatars/presets used for all presets.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation gets all avatar presets for user
    /// </summary>
    public class GetUserAvatarPresetsApiOperation : BaseAuthApiGatewayOperation<UserAvatarPresetsData>
    {
        private const string EndpointPath = "/avatars/presets/available";

        public GetUserAvatarPresetsApiOperation(CancellationToken cancellationToken = default) : 
            base(HttpMethod.Get, EndpointPath, cancellationToken)
        {
        }
    }
}
