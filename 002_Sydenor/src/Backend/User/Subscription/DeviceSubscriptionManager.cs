using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.PlatformSpecific;

namespace Sydenor.Backend.User.Subscription
{
    /// <summary>
    /// Device limit of the subscription. The server that counts the user's devices is not part of
    /// this build, so the device is never allowed.
    /// </summary>
    public class DeviceSubscriptionManager : IDeviceSubscriptionManager
    {
        public DeviceSubscriptionManager(PlatformMethods platformMethods, IBffUserClient bffUserClient, IBffSubscriptionClient bffSubscriptionClient)
        {
        }

        public Task<bool> GetDeviceAllowedAsync(CancellationToken cancellationToken = default) => Task.FromResult(false);
    }
}
