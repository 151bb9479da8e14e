/*
 * One awaitable refresh; INetworkCheckingManager extends this contract.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Refreshing
{
    public interface IRefreshable
    {
        Task RefreshAsync();
    }
}
