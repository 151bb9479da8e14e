/*
 * Applies a preset to the user with a PUT to /avatars/presets/{presetId}, sending the colour
 * through SetJsonPayloadBody.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    /// <summary>
    /// Operation sets a user avatar
    /// </summary>
    public class SetUserPresetApiOperation : BaseAuthApiGatewayOperation<bool>
    {
        private const string EndpointPath = "/avatars/presets/{0}";

        public SetUserPresetApiOperation(string presetId, string color,
            CancellationToken cancellationToken = default) : 
            base(HttpMethod.Put, string.Format(EndpointPath, presetId), cancellationToken)
        {
            SetJsonPayloadBody(color);
        }
        
        /// <summary>
        /// Ignores the body: true only for a non-null response with a 2xx status, so e.g. 204 gives
        /// true and 404 gives false.
        /// </summary>
        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            return Task.FromResult(response != null && response.IsSuccessStatusCode);
        }
    }
}
