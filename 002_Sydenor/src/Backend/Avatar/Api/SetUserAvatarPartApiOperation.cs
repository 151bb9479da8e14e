/*
 * POSTs to /avatars/parts/{partId} with the colour hex set through SetJsonPayloadBody and expects
 * a UserAvatarSetup back. The update operation uses PUT on the same path and returns only a
 * success flag.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation adds an avatar part to user existed avatar
    /// </summary>
    public class SetUserAvatarPartApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup>
    {
        private const string Path = "/avatars/parts/{0}";

        public SetUserAvatarPartApiOperation(string partId, string colorHex,
            CancellationToken cancellationToken = default) : 
            base(HttpMethod.Post, string.Format(Path, partId), cancellationToken)
        {
            SetJsonPayloadBody(colorHex);
        }
    }
}
