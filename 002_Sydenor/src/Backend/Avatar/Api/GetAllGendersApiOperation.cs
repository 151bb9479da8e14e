/*
 * Fetches the avatar genders as AllAvatarGendersData with a GET to /avatars/genders; sending and
 * response parsing are left to BaseAuthApiGatewayOperation.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetAllGendersApiOperation : BaseAuthApiGatewayOperation<AllAvatarGendersData>
    {
        private const string EndpointPath = "/avatars/genders";

        public GetAllGendersApiOperation(CancellationToken cancellationToken = default):
            base(HttpMethod.Get, EndpointPath, cancellationToken)
        {
        }
    }
}
