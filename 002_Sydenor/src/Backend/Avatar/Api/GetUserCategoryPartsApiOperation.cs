/*
 * Loads the user's parts in one category as AvatarUserCategoryPartsData with a GET; string.Format
 * inserts the id as given, so categoryId "hair" gives /avatars/parts/categories/hair.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation loads all parts in the category belonging to user
    /// </summary>
    public class GetUserCategoryPartsApiOperation : BaseAuthApiGatewayOperation<AvatarUserCategoryPartsData>
    {
        private const string PathTemplate = "/avatars/parts/categories/{0}";

        public GetUserCategoryPartsApiOperation(string categoryId,
            CancellationToken cancellationToken = default) : 
            base(HttpMethod.Get, string.Format(PathTemplate, categoryId), cancellationToken)
        {
        }
    }
}
