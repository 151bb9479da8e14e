/*
 * Keeps the signed-in user's access and refresh tokens together with a computed UTC expiry, and
 * hands out the access token on demand. Init stores the refresh service and the first token.
 * GetAccessTokenAsync and the periodic IRefreshable.RefreshAsync both go through
 * RefreshTokenAsync, which lets one refresh run at a time and re-checks expiry after waiting.
 * SetToken derives the expiry and the user uid from each new token. Clear, or a refused refresh,
 * resets all state to empty.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;

namespace Sydenor.Backend.Auth.AuthService
{
    /// <summary>
    /// The access token counts as expired a minute before its "exp" claim (or expires_in when the
    /// token is no JWT); asking for it then refreshes it first, one refresh at a time. The
    /// periodic refresh renews it five minutes ahead. A refresh the server refuses ends the
    /// session: the tokens are dropped and ApiForceLogoutMessage is published.
    /// </summary>
    public class SydenorOAuthTokenService : IOAuthTokenService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan RefreshAhead = TimeSpan.FromMinutes(5);

        private readonly IEventAggregator messenger;
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        private readonly IJwtTokenDataProvider jwtTokenDataProvider;
        /// <summary>
        /// A count of 1 allows only one refresh request in flight; later callers wait on it.
        /// </summary>
        private readonly SemaphoreSlim refreshLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set by Init, and null before Init and after Clear. While it is null, a refresh throws
        /// the NO_REFRESH_TOKEN grant exception, which also triggers the logout path.
        /// </summary>
        private IUserRefreshService userRefreshService;
        private string accessToken;
        private string firebaseUid;
        private DateTime expiresAtUtc;

        public string RefreshToken { get; private set; }

        /// <summary>
        /// True while either token is held; Clear nulls both.
        /// </summary>
        public bool HasUserToken => RefreshToken != null || accessToken != null;

        public SydenorOAuthTokenService(IEventAggregator messenger, ICurrentDateTimeProvider dateTimeProvider, IJwtTokenDataProvider jwtTokenDataProvider)
        {
            this.messenger = messenger;
            this.dateTimeProvider = dateTimeProvider;
            this.jwtTokenDataProvider = jwtTokenDataProvider;
        }

        public void Init(OAuth2Token token, IUserRefreshService refreshService)
        {
            userRefreshService = refreshService;
            SetToken(token);
        }

        /// <summary>
        /// Returns null when no tokens are held, without trying a refresh.
        /// </summary>
        public async Task<string> GetAccessTokenAsync(CancellationToken ct = default, bool isAsyncSource = true)
        {
            if (!HasUserToken)
                return null;
            // Example: with the expiry at 12:00 and the time now 11:59:30, adding one minute
            // passes the expiry, so the caller waits for a refresh. At 11:58:00 the cached token
            // is returned straight away.
            if (IsExpiringWithin(ExpiryMargin))
                await RefreshTokenAsync(ExpiryMargin, ct).ConfigureAwait(false);
            return accessToken;
        }

        /// <summary>
        /// DateTime.MinValue makes IsExpiringWithin true for any margin, so the next access-token
        /// request refreshes first.
        /// </summary>
        public void InvalidateGrantToken() => expiresAtUtc = DateTime.MinValue;

        /// <summary>
        /// The token is ignored; this only marks the token as expired.
        /// </summary>
        public void InvalidateGrantToken(CancellationToken ct) => InvalidateGrantToken();

        /// <summary>
        /// Also drops the refresh service, so refreshes fail until Init runs again.
        /// </summary>
        public void Clear()
        {
            accessToken = null;
            RefreshToken = null;
            firebaseUid = null;
            userRefreshService = null;
            expiresAtUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Acts only within five minutes of the expiry. Every failure, including a refused refresh
        /// that has already logged the user out, is logged and not thrown.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            if (!HasUserToken || !IsExpiringWithin(RefreshAhead))
                return;
            try
            {
                await RefreshTokenAsync(RefreshAhead, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Token refresh failed: {Message}", e.Message);
            }
        }

        /// <summary>
        /// Both sides are in UTC. expiresAtUtc comes from SetToken or is MinValue.
        /// </summary>
        private bool IsExpiringWithin(TimeSpan margin) => dateTimeProvider.GetNow().ToUniversalTime() + margin >= expiresAtUtc;

        private async Task RefreshTokenAsync(TimeSpan margin, CancellationToken ct)
        {
            // The wait sits outside the try, so cancellation while waiting throws without reaching
            // the finally. A slot that was never taken is therefore never released.
            await refreshLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Another caller may have refreshed while this one waited.
                if (!IsExpiringWithin(margin))
                    return;
                // This exception is caught by the handler below, so a missing refresh token also
                // clears the state and publishes the logout.
                if (RefreshToken == null || userRefreshService == null)
                    throw new OAuth2InvalidGrantException("NO_REFRESH_TOKEN", "No refresh token, is the user logged in?");
                SetToken(await userRefreshService.RefreshTokenAsync(RefreshToken, ct).ConfigureAwait(false));
            }
            catch (Exception e) when (e is OAuth2InvalidGrantException || e is OAuth2InvalidClientException)
            {
                // The uid is read before Clear nulls it, so the logout message names the user who
                // was signed out.
                var uid = firebaseUid;
                Clear();
                Log.Warn(e, "Refresh token refused, logging out: {Message}", e.Message);
                // The second argument is true when the client, not the grant, was refused. A null
                // messenger skips the message but still clears and rethrows.
                messenger?.PublishOnUIThread(new ApiForceLogoutMessage(uid, e is OAuth2InvalidClientException));
                throw;
            }
            finally
            {
                refreshLock.Release();
            }
        }

        private void SetToken(OAuth2Token token)
        {
            // A token without an access token is rejected before any state changes.
            if (token?.AccessToken == null)
                throw new ArgumentException("The token has no access token", nameof(token));
            accessToken = token.AccessToken;
            // A refresh answer that carries no new refresh token keeps the old one.
            RefreshToken = token.RefreshToken ?? RefreshToken;
            var now = dateTimeProvider.GetNow().ToUniversalTime();
            // Example: ExpiresIn 900 received at 10:00 gives an expiry of 10:15. A zero or
            // negative value falls back to one hour. A JWT "exp" claim then overrides either.
            expiresAtUtc = now.AddSeconds(token.ExpiresIn > 0 ? token.ExpiresIn : 3600);
            try
            {
                var jwt = jwtTokenDataProvider.Decode(token.AccessToken);
                expiresAtUtc = jwt.ExpiresUtc ?? expiresAtUtc;
                // The uid comes from the "user_id" claim, falling back to "sub", and is null if
                // neither exists.
                firebaseUid = (jwt.Payload.TryGetValue("user_id", out var uid) ? uid : jwt.Payload.TryGetValue("sub", out var sub) ? sub : null)?.ToString();
            }
            catch (Exception e) when (e is FormatException || e is System.Text.Json.JsonException)
            {
                // Not a JWT: expires_in tells the lifetime.
            }
        }
    }
}
