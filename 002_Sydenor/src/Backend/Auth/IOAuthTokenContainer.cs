using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Auth
{
    /// <summary>
    /// The token an operation sends; a refused token is invalidated so that the next call gets a
    /// fresh one.
    /// </summary>
    public interface IOAuthTokenContainer
    {
        Task<string> GetAccessTokenAsync(CancellationToken ct = default, bool isAsyncSource = true);

        void InvalidateGrantToken();
    }
}
