/*
 * Describes a GET of the wallet balance endpoint with a response typed as BalanceResultData. It
 * sends no body and passes only the method, endpoint and an optional cancellation token to its
 * base.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Coins.Api
{
    public class GetBalanceApiGatewayOperation : BaseAuthApiGatewayOperation<BalanceResultData>
    {
        private const string Endpoint = "/wallet/balance/";

        public GetBalanceApiGatewayOperation(CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, Endpoint, cancellationToken)
        {
        }
    }
}
