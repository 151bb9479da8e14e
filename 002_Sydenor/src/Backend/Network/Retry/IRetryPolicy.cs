/*
 * Hands out an IRetryController; the returned controller is IDisposable.
 */
namespace Sydenor.Backend.Network.Retry
{
    public interface IRetryPolicy
    {
        IRetryController GetRetryController();
    }
}
