using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Refreshing;

namespace Sydenor.Backend.Auth.AuthService
{
    public interface IOAuthTokenProvider : IOAuthTokenContainer
    {
        bool HasUserToken { get; }
    }

    /// <summary>
    /// Holds the signed-in user's tokens and refreshes the access token before it expires.
    /// </summary>
    public interface IOAuthTokenService : IOAuthTokenProvider, IRefreshable
    {
        string RefreshToken { get; }

        void Init(OAuth2Token token, IUserRefreshService userRefreshService);

        void InvalidateGrantToken(CancellationToken ct);

        void Clear();
    }

    /// <summary>
    /// Trades a refresh token for new tokens.
    /// </summary>
    public interface IUserRefreshService
    {
        Task<OAuth2Token> RefreshTokenAsync(string refreshToken, CancellationToken ct);
    }
}
