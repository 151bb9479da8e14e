/*
 * Sends HTTP requests with a bearer token from the OAuth token service. When the server reports an
 * invalid token, it invalidates the grant, gets a new access token and sends one cloned request.
 * GetTokenPasswordAsync logs in with a user name and password and, on success, initializes the
 * token service; SendAsync needs that initialization first, because it refuses to run without a
 * user token.
 */
using Caliburn.Micro;
using Sydenor.Backend.Http;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.Api;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Auth.OAuth2;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Api.OAuth2
{
    [Obsolete("Should be obsolete and removed with VTAPI kill.")]
    public class OAuth2Client
    {
        #region Properties

        public readonly OAuth2Config Config;

        private readonly HttpClient http;

        /// <summary>
        /// Not null-checked; used only when a password login returns a token.
        /// </summary>
        private readonly IUserRefreshService userRefreshService;

        private readonly IOAuthTokenService oAuthTokenService;

        #endregion Properties

        #region Public methods

        public OAuth2Client(
            HttpClient http,
            OAuth2Config config,
            IUserRefreshService userRefreshService,
            IOAuthTokenService oAuthTokenService)
        {
            this.userRefreshService = userRefreshService;
            this.oAuthTokenService = oAuthTokenService ?? throw new ArgumentException(nameof(oAuthTokenService));
            this.http = http ?? throw new ArgumentNullException(nameof(http));
            this.Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        #endregion

        #region Public methods

        public virtual async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // No request is sent when there is no user token.
            if (!this.oAuthTokenService.HasUserToken)
            {
                throw new OAuth2Exception("No OAuth token, is the user logged in?");
            }

            var accessToken = await oAuthTokenService.GetAccessTokenAsync(token, isAsyncSource: false);
            if (string.IsNullOrEmpty(accessToken))
            {
                // Builds a local 401 response without calling the server; the request is attached
                // so the caller can inspect it.
                return new HttpResponseMessage(HttpStatusCode.Unauthorized){RequestMessage = request};
            }

            // Add authorization header
            request.SetBearerToken(accessToken);

            // Send request
            var response = await SendRawAsync(request, token);

            // If the response status code is invalid, refresh the access token (get a new grant)
            if (!await response.IsResponseInvalidToken())
            {
                // All is good
                return response;
            }

            // Checked before invalidation, so a cancelled call leaves the grant as it is.
            token.ThrowIfCancellationRequested();
            // Invalid tokens
            this.oAuthTokenService.InvalidateGrantToken(token);

            accessToken = await this.oAuthTokenService.GetAccessTokenAsync(token, isAsyncSource: false);

            token.ThrowIfCancellationRequested();

            if (string.IsNullOrEmpty(accessToken))
            {
                // Returns the first response, still undisposed, when no new token can be obtained.
                return response;
            }

            //we need clone because the request can't be resending after sent
            response.Dispose();
            // Only one retry is made; its response is returned whatever its status.
            var clonedRequest = await request.CloneAsync();
            try
            {
                clonedRequest.SetBearerToken(accessToken);
                response = await this.SendRawAsync(clonedRequest, token);
                return response;
            }
            finally
            {
                // Disposes only the clone; the caller still owns the original request.
                clonedRequest?.Dispose();
            }
        }

        /// <summary>
        /// Resolves the client secret container from IoC at call time. A null token leaves the
        /// token service uninitialized.
        /// </summary>
        public async Task<OAuth2Token> GetTokenPasswordAsync(string username, string password)
        {
            var token = await new GetAccessTokenOperation(username,
                password,
                IoC.Get<IClientSecretContainer>()).SendAsync(http);
            if (token != null)
            {
                this.oAuthTokenService.Init(token, userRefreshService);
            }

            return token;
        }

        #endregion

        #region Private methods

        private async Task<HttpResponseMessage> SendRawAsync(HttpRequestMessage request, CancellationToken token)
        {
            // ConfigureAwait(false) lets the code after this await run off the caller's
            // synchronization context.
            return await http.SendAsync(request, token).ConfigureAwait(false);
        }

        #endregion
    }
}
