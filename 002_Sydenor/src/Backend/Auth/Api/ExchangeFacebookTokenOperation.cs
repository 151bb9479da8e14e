/*
 * Turns a Facebook access token into token-exchange request data through the injected factory and
 * passes it with the cancellation token to BaseTokenOperation.
 */
using System.Threading;

namespace Sydenor.Backend.Auth.Api
{
    public sealed class ExchangeFacebookTokenOperation : BaseTokenOperation
    {
        public ExchangeFacebookTokenOperation(
            string facebookAccessToken,
            IOauthTokenOperationDataFactory dataFactory,
            CancellationToken cancellationToken = default)
            : base(dataFactory.CreateExchangeFacebookTokenOperationData(facebookAccessToken), cancellationToken)
        {
        }
    }
}
