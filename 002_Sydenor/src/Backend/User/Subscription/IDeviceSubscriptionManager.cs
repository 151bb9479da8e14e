/*
 * Asynchronously reports whether a device is allowed, as a bool, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.User.Subscription
{
    public interface IDeviceSubscriptionManager
    {
        Task<bool> GetDeviceAllowedAsync(CancellationToken cancellationToken = default);
    }
}
