/*
 * Fetches avatar part category types as AvatarCategoryTypesData with a GET to
 * /avatars/parts/category-types. The constructor only fixes method and path; any cancellation
 * token goes to the base class.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation gets list of avatar part bodyTypeCategories
    /// </summary>
    public class GetAvatarCategoryTypesApiGatewayOperation : BaseAuthApiGatewayOperation<AvatarCategoryTypesData>
    {
        private const string Path = "/avatars/parts/category-types";

        public GetAvatarCategoryTypesApiGatewayOperation(CancellationToken cancellationToken = default) : 
            base(HttpMethod.Get, Path, cancellationToken)
        {
        }
    }
}
