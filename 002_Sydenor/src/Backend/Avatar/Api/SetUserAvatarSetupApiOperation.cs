/*
 * Sends the user's whole avatar setup with a PUT to /avatars, serialized into the body by
 * SetJsonBody, and expects a UserAvatarSetup back.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation sets a user avatar
    /// </summary>
    public class SetUserAvatarSetupApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup>
    {
        private const string RequestPath = "/avatars";

        public SetUserAvatarSetupApiOperation(UserAvatarSetup setup,
            CancellationToken cancellationToken = default) : 
            base(HttpMethod.Put, RequestPath, cancellationToken)
        {
            SetJsonBody(setup);
        }
    }
}
