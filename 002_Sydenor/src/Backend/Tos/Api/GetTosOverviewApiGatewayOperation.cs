/*
 * Declares an authenticated GET for a user's latest consent overview, with the user id formatted
 * into the path. Response parsing is not overridden here.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Tos.Model;

namespace Sydenor.Backend.Tos.Api
{
    public class GetTosOverviewApiGatewayOperation : BaseAuthApiGatewayOperation<TosOverviewData>
    {
        private const string Endpoint = "/terms-of-service/users/{0}/latest-consent-overview";
        
        public GetTosOverviewApiGatewayOperation(string firebaseUid, CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, string.Format(Endpoint, firebaseUid), cancellationToken)
        {
        }
    }
}
