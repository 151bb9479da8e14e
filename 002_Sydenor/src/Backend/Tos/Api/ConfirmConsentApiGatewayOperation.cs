/*
 * Builds an authenticated PUT that confirms a terms-of-service consent for one user, with the user
 * id formatted into the path and the term id sent as the JSON body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Tos.Model;

namespace Sydenor.Backend.Tos.Api
{
    public class ConfirmConsentApiGatewayOperation : BaseAuthApiGatewayOperation<bool>
    {
        
        private const string Endpoint = "/terms-of-service/users/{0}/consents/confirm";
        
        public ConfirmConsentApiGatewayOperation(string firebaseUid, ConfirmConsentRequestData data, CancellationToken cancellationToken = default)
            : base(HttpMethod.Put, string.Format(Endpoint, firebaseUid), cancellationToken)
        {
            SetJsonBody(data, null);
        }

        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            // A non-success status or a null response yields false instead of throwing, so callers
            // must check the result.
            return Task.FromResult<bool>(response != null && response.IsSuccessStatusCode);
        }
    }
}
