/*
 * Loads one user's avatar as UserAvatarSetup with a GET to /avatars/{firebaseUid}. string.Format
 * inserts the id as given, e.g. "abc" gives /avatars/abc.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation loads an avatar for the user with <see cref="firebaseUid"/>
    /// </summary>
    public class GetUserAvatarSetupApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup>
    {
        private const string RequestPath = "/avatars/{0}";

        public GetUserAvatarSetupApiOperation(string firebaseUid,
            CancellationToken cancellationToken = default) : 
            base(HttpMethod.Get, string.Format(RequestPath, firebaseUid), cancellationToken)
        {
        }
    }
}
