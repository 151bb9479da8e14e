/*
 * Turns an Apple identity token and its raw nonce into token-exchange request data through the
 * injected factory, then hands that data and the cancellation token to BaseTokenOperation.
 */
using System.Threading;

namespace Sydenor.Backend.Auth.Api
{
    public sealed class ExchangeAppleTokenOperation : BaseTokenOperation
    {
        public ExchangeAppleTokenOperation(
            byte[] appleIdToken,
            string rawNonce,
            IOauthTokenOperationDataFactory dataFactory,
            CancellationToken cancellationToken = default)
            : base(dataFactory.CreateExchangeAppleTokenOperationData(appleIdToken, rawNonce), cancellationToken)
        {
        }
    }
}
