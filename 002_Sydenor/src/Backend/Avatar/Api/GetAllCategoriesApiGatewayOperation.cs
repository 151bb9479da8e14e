/*
 * Fetches avatar part categories as AvatarCategoriesData with a GET to /avatars/parts/categories,
 * leaving sending and parsing to the base class.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetAllCategoriesApiGatewayOperation : BaseAuthApiGatewayOperation<AvatarCategoriesData>
    {
        private const string Path = "/avatars/parts/categories";

        public GetAllCategoriesApiGatewayOperation(CancellationToken cancellationToken = default) : 
            base(HttpMethod.Get, Path, cancellationToken)
        {
        }
    }
}
