/*
 * Adds the user's access token to an API operation. The token container is handed to each request
 * the operation creates, and the auth validators switched on in the constructor turn a 401 answer
 * into OAuth2InvalidGrantException. SendAsync answers that exception by invalidating the grant
 * token and sending once more. Language headers queued by SetLangHeader are applied in
 * CreateOperation.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.OAuth2;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// A call with the user's token to a server of its own address. A refused token is
    /// invalidated and the call is tried once more with a fresh one.
    /// </summary>
    public abstract class BaseAuthHttpApiOperation<T> : BaseHttpApiOperation<T>, IAuthApiGatewayOperation
    {
        private IOAuthTokenContainer tokenContainer;

        protected BaseAuthHttpApiOperation(HttpMethod method, Uri baseUri, string endpointPath,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default)
            : base(method, baseUri, endpointPath, completionOption, retryPolicy, cancellationToken)
        {
            // With this, a 401 answer throws OAuth2InvalidGrantException, which SendAsync below
            // catches.
            ValidationHandlerBuilder.WithAuthValidators();
        }

        public void SetAuthHttpOperation(IOAuthTokenContainer token) => tokenContainer = token;

        /// <summary>
        /// Queued, not applied: the action runs on each request that CreateOperation builds later,
        /// and TryParseAdd drops a value it cannot parse.
        /// </summary>
        public void SetLangHeader(string lang) => headersAddActions.Add(h => h.AcceptLanguage.TryParseAdd(lang));

        public override IHttpRequestOperation CreateOperation()
        {
            var operation = base.CreateOperation();
            operation.TokenContainer = tokenContainer;
            AddAllHeaders(operation);
            return operation;
        }

        public override async Task<T> SendAsync(IHttpRequestManager requestManager, QueueId queueId)
        {
            try
            {
                return await SendAsync(() => requestManager.AddOperation(this, queueId));
            }
            catch (OAuth2InvalidGrantException) when (tokenContainer != null)
            {
                // Reached only when a container was set; without one the exception goes to the
                // caller. The second attempt has no such catch, so a second refusal also
                // propagates.
                tokenContainer.InvalidateGrantToken();
                return await SendAsync(() => requestManager.AddOperation(this, queueId));
            }
        }
    }
}
