/*
 * Checks when SydenorOAuthTokenService refreshes its access token, and how a refused grant is
 * handled. A settable clock, a refresher that counts its calls and a GraphQL client that refuses
 * only its first send make each step visible. Access tokens are JWTs built here with an exp claim
 * relative to the clock. Moving Clock.Now forward therefore decides whether a refresh is due.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.GraphQL;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Challenge.Api;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class OAuthTokenServiceTests
    {
        /// <summary>
        /// Now is a public field that the tests move forward. Both members read it, so they always
        /// agree.
        /// </summary>
        private class Clock : ICurrentDateTimeProvider
        {
            public DateTime Now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            public DateTime GetNow() => Now;
            public long UnixTimeMilliseconds() => new DateTimeOffset(Now).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Answer receives the refresh token the service passes in. If Answer throws, the exception
        /// leaves RefreshTokenAsync directly instead of as a faulted task.
        /// </summary>
        private class Refresher : IUserRefreshService
        {
            public int Calls;
            public Func<string, OAuth2Token> Answer;
            public Task<OAuth2Token> RefreshTokenAsync(string refreshToken, CancellationToken ct)
            {
                Calls++;
                return Task.FromResult(Answer(refreshToken));
            }
        }

        private class RefusingOnceClient : ISydenorGraphQLClient
        {
            public int Calls;
            /// <summary>
            /// The post-increment makes only call 0 fail, with an invalid grant. Later calls
            /// succeed with default(T).
            /// </summary>
            public Task<T> SendAsync<T>(SydenorGraphQLRequest request, CancellationToken cancellationToken) =>
                Calls++ == 0 ? Task.FromException<T>(new OAuth2InvalidGrantException("TOKEN_EXPIRED")) : Task.FromResult(default(T));
        }

        /// <summary>
        /// The header and the payload with user_id and exp in Unix seconds are encoded. The third
        /// segment is fixed text.
        /// </summary>
        private static string Jwt(DateTime expiresUtc)
        {
            // Turns standard Base64 into the URL-safe form: padding is dropped and + and / become
            // - and _.
            static string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Part("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." +
                   Part($"{{\"user_id\":\"uid-1\",\"exp\":{new DateTimeOffset(expiresUtc).ToUnixTimeSeconds()}}}") + ".c2ln";
        }

        [Fact]
        public async Task AccessTokenIsRefreshedOnlyWhenItExpires()
        {
            var clock = new Clock();
            var service = new SydenorOAuthTokenService(null, clock, new JwtTokenDataProvider());
            // The first token expires in 10 minutes and the second in 70.
            var first = Jwt(clock.Now.AddMinutes(10));
            var second = Jwt(clock.Now.AddMinutes(70));
            // Appending -next shows both which refresh token was sent and that the stored one gets
            // replaced.
            var refresher = new Refresher { Answer = r => new OAuth2Token { AccessToken = second, RefreshToken = r + "-next" } };
            service.Init(new OAuth2Token { AccessToken = first, RefreshToken = "refresh" }, refresher);

            Assert.Equal(first, await service.GetAccessTokenAsync());
            Assert.Equal(0, refresher.Calls);

            // Nine and a half minutes later, 30 seconds of the first token remain, and that is
            // already enough to trigger a refresh.
            clock.Now = clock.Now.AddMinutes(9.5);
            Assert.Equal(second, await service.GetAccessTokenAsync());
            Assert.Equal(1, refresher.Calls);
            // The refresh token returned by the refresher replaces the old one.
            Assert.Equal("refresh-next", service.RefreshToken);

            // The second token still has about 60 minutes left. Only the invalidation causes the
            // third call.
            service.InvalidateGrantToken();
            await service.GetAccessTokenAsync();
            Assert.Equal(2, refresher.Calls);
        }

        [Fact]
        public async Task RefusedGrantOfAnAuthenticatedGraphQLOperationIsInvalidatedAndTheOperationSentAgain()
        {
            var clock = new Clock();
            var service = new SydenorOAuthTokenService(null, clock, new JwtTokenDataProvider());
            var refresher = new Refresher { Answer = r => new OAuth2Token { AccessToken = Jwt(clock.Now.AddMinutes(70)), RefreshToken = r } };
            // A 30-minute token needs no refresh by expiry, so any refresh here comes from the
            // refused send.
            service.Init(new OAuth2Token { AccessToken = Jwt(clock.Now.AddMinutes(30)), RefreshToken = "refresh" }, refresher);
            var operation = new RegisterToChallenge("uid-1", "challenge-1", Fake<IGraphQLQueryProvider>.Of((_, _) => "mutation"), CancellationToken.None);
            operation.SetAuthToken(service);
            var client = new RefusingOnceClient();

            // The first send fails with TOKEN_EXPIRED. The operation invalidates the grant and
            // sends again.
            await operation.SendAsync(client);

            Assert.Equal(2, client.Calls);
            await service.GetAccessTokenAsync();
            // Exactly one refresh follows the invalidation.
            Assert.Equal(1, refresher.Calls);
        }

        [Fact]
        public async Task RefusedRefreshEndsTheSession()
        {
            var clock = new Clock();
            var service = new SydenorOAuthTokenService(null, clock, new JwtTokenDataProvider());
            var refresher = new Refresher { Answer = _ => throw new OAuth2InvalidGrantException("TOKEN_EXPIRED") };
            // With 30 seconds left, the first GetAccessTokenAsync call goes to the refresher,
            // which refuses.
            service.Init(new OAuth2Token { AccessToken = Jwt(clock.Now.AddSeconds(30)), RefreshToken = "refresh" }, refresher);

            // The refusal reaches the caller unchanged.
            await Assert.ThrowsAsync<OAuth2InvalidGrantException>(() => service.GetAccessTokenAsync());
            Assert.False(service.HasUserToken);
            // After the session ends, a later call returns null instead of throwing.
            Assert.Null(await service.GetAccessTokenAsync());
        }
    }
}
