/*
 * Asks the subscription client whether this device, identified by PlatformMethods.DeviceId, may
 * use the subscription.
 */
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.PlatformSpecific;

namespace Sydenor.Backend.User.Subscription
{
    /// <summary>
    /// Device limit of the subscription, as the back end tells it for this device.
    /// </summary>
    public class DeviceSubscriptionManager : IDeviceSubscriptionManager
    {
        private readonly PlatformMethods platformMethods;
        private readonly IBffSubscriptionClient bffSubscriptionClient;

        public DeviceSubscriptionManager(PlatformMethods platformMethods, IBffUserClient bffUserClient, IBffSubscriptionClient bffSubscriptionClient)
        {
            this.platformMethods = platformMethods;
            this.bffSubscriptionClient = bffSubscriptionClient;
        }

        /// <summary>
        /// A null answer counts as not allowed. Exceptions from the client are not caught here and
        /// reach the caller, along with the cancellation token.
        /// </summary>
        public async Task<bool> GetDeviceAllowedAsync(CancellationToken cancellationToken = default) =>
            (await bffSubscriptionClient.GetDeviceSubscriptionAsync(platformMethods.DeviceId(), cancellationToken))?.IsAllowed ?? false;
    }
}
