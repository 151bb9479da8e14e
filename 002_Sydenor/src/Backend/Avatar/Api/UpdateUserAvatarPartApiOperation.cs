/*
 * Updates a part's colour with a PUT to /avatars/parts/{partId}, the same path the add operation
 * POSTs to, sending the hex through SetJsonPayloadBody.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation updates an avatar part for the user
    /// </summary>
    public class UpdateUserAvatarPartApiOperation : BaseAuthApiGatewayOperation<bool>
    {
        private const string Path = "/avatars/parts/{0}";

        public UpdateUserAvatarPartApiOperation(string partId, string colorHex,
            CancellationToken cancellationToken = default) : 
            base(HttpMethod.Put, string.Format(Path, partId), cancellationToken)
        {
            SetJsonPayloadBody(colorHex);
        }
        
        /// <summary>
        /// Ignores the body: true only for a non-null response with a 2xx status, e.g. 200 gives
        /// true and 500 gives false.
        /// </summary>
        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            return Task.FromResult(response != null && response.IsSuccessStatusCode);
        }
    }
}
