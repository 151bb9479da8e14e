/*
 * Owns the shared HTTP plumbing for the legacy API operations: one HttpClient, built once with the
 * service-request queue handler, and an OAuth2Client wrapping that same HttpClient. The OAuth
 * client is replaced, not changed: SetOAuthClient installs one bound to a user refresh service,
 * and Logout cancels what is pending on the HttpClient, then installs a fresh client without one.
 * ApiOperation asks it for the client to send with, the cancellation token to use and a metric
 * scope around each request.
 */
using System;
using System.Net.Http;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.DelegationHandler;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Settings;
using NLog;
using PeldaRia.Utils.Security;

namespace Sydenor.Backend.Api
{
    [Obsolete("Should be obsolete and removed with VTAPI kill.")]
    public class ApiManager
    {
        public OAuth2Config Config { get; private set; }

        public const string ClientId = "YOUR_CLIENT_ID";
        private const string ClientSecret = "YOUR_ENCRYPTED_CLIENT_SECRET";

        private readonly IOAuthTokenService oAuthTokenService;
        private readonly ICancellationTokenProvider cancellationTokenProvider;
        private readonly IMetricManager metricManager;

        private readonly HttpClient httpClient;
        private OAuth2Client oAuthClient;
        private readonly object oAuthLock = new object();

        public ApiManager(IHttpClientFactory factory, IOAuthTokenService oAuthTokenService, ICancellationTokenProvider cancellationTokenProvider, IMetricManager metricManager,
            IDelegationHandlerProvider handlerProvider = null)
        {
            this.oAuthTokenService = oAuthTokenService;
            this.cancellationTokenProvider = cancellationTokenProvider;
            // A null metric manager falls back to DummyMetricManager, so GetDurationLogScope never
            // calls through null.
            this.metricManager = metricManager ?? new DummyMetricManager();
            
            // Config and httpClient must both exist before CreateOAuthClient runs, because every
            // OAuth2Client is built from them; keep this order.
            Config = CreateConfig();
            httpClient = factory.CreateWithUA(handlerProvider?.HandlerForRequestQueue(QueueId.ServiceRequests));
            CreateOAuthClient();
        }

        /// <summary>
        /// Gets current OAuth client.
        /// </summary>
        public virtual OAuth2Client GetOAuthClient() {
            // Reads under the same lock CreateOAuthClient writes under, so a caller sees the
            // client most recently installed by SetOAuthClient or Logout.
            lock (oAuthLock)
            {
                return oAuthClient;
            }
        }

        /// <summary>
        /// Gets current http client.
        /// </summary>
        public HttpClient GetHttpClient()
        {
            return httpClient;
        }

        /// <summary>
        /// Sets up client for authenticated user.
        /// </summary>
        public void SetOAuthClient(IUserRefreshService userRefreshService)
        {
            CreateOAuthClient(userRefreshService);
        }

        /// <summary>
        /// Log out method. Cancel all pending requests and destroys OAuth client.
        /// </summary>
        public void Logout()
        {
            // Cancels requests pending on the shared HttpClient, which is also handed to the
            // current OAuth2Client, before the user-bound client is replaced.
            httpClient.CancelPendingRequests();
            CreateOAuthClient();
        }

        /// <summary>
        /// Always builds a new OAuth2Client on the shared HttpClient and Config; callers already
        /// holding the old instance keep using it.
        /// </summary>
        private OAuth2Client CreateOAuthClient(IUserRefreshService userRefreshService = null)
        {
            lock (oAuthLock)
            {
                oAuthClient = new OAuth2Client(httpClient, Config, userRefreshService, oAuthTokenService);
                return oAuthClient;
            }
        }

        /// <summary>
        /// An explicit token wins; CancellationToken.None, which is also what default gives, falls
        /// through to the provider: the user-operation token for OAuth requests, the general
        /// operation token otherwise.
        /// </summary>
        public CancellationToken ProcessOperationCancellationToken(CancellationToken explicitToken, bool isAuthRequest)
        {
            if (explicitToken != CancellationToken.None)
                return explicitToken;
            
            if (isAuthRequest)
                return cancellationTokenProvider.GetUserOperationToken();
            
            return cancellationTokenProvider.GetOperationToken();
        }

        /// <summary>
        /// memberName is filled by the compiler with the caller's name, e.g. "SendAsync" when
        /// called from ApiOperation.
        /// </summary>
        public IHttpDurationLogScope GetDurationLogScope(LogEventBuilder leb, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            return metricManager.CreateHttpDurationMetricScope(leb, memberName);
        }

        /// <summary>
        /// Called only from the constructor: the token endpoint is relative to the same VTApiUrl
        /// the operations use, scope is "login", and ClientSecret is passed through
        /// SimpleCryptor.DecryptAscii.
        /// </summary>
        private static OAuth2Config CreateConfig() => new OAuth2Config
        {
            ServerUri = AppConfig.VTApiUrl,
            AccessTokenUri = "oauth2/access-token",
            ClientId = ClientId,
            ClientSecret = SimpleCryptor.DecryptAscii(ClientSecret),
            Scope = "login"
        };
    }
}
