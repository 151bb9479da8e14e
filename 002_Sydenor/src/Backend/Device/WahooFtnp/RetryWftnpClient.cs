// Stand-in for the Wi-Fi trainer link (a device, not rebuilt; its message layout is not in this code): the TCP connection and its status are real, every trainer request fails with NotSupportedException.
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Device.WahooFtnp.Tcp.Model;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Tcp;
using Sydenor.Backend.Network.Tcp.Model;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.WahooFtnp
{
    /// <summary>
    /// Implements the trainer client over an ITcpClient. Connecting, disconnecting, endpoint
    /// changes and the unavailable status go straight to the TCP client, whose status changes are
    /// raised again with this client as sender. Requests for services, characteristics, reads,
    /// writes and notifications return a task that has already faulted rather than throwing, so
    /// callers see the failure only when they await the task or continue from it.
    /// </summary>
    public class RetryWftnpClient : IWftnpClient
    {
        private readonly ITcpClient tcpClient;

        public RetryWftnpClient(ITcpClient tcpClient, IRetryPolicyFactory retryPolicyFactory, IClock clock)
        {
            // The TCP client is required, and its StatusChanged handler is attached here; Dispose
            // detaches it.
            this.tcpClient = tcpClient ?? throw new ArgumentNullException(nameof(tcpClient));
            this.tcpClient.StatusChanged += OnTcpStatusChanged;
        }

        public event EventHandler<WftnpCharacteristicNotificationEventArgs> CharacteristicNotificationReceived;

        public event EventHandler<TcpClientStatusEventArgs> StatusChanged;

        /// <summary>
        /// Raised again with this client as sender, so listeners only ever see this client.
        /// </summary>
        private void OnTcpStatusChanged(object sender, TcpClientStatusEventArgs e) => StatusChanged?.Invoke(this, e);

        public Task ConnectAsync(string ip, int port, CancellationToken ct = default) => tcpClient.ConnectAsync(ip, port, ct);

        public Task<Guid[]> GetServicesAsync(CancellationToken ct = default) => Task.FromException<Guid[]>(Unsupported());

        public Task<ServiceCharacteristicsResponse> GetServiceCharacteristicsAsync(Guid serviceId, CancellationToken ct = default) =>
            Task.FromException<ServiceCharacteristicsResponse>(Unsupported());

        public Task<WftnpReadCharacteristicResponse> ReadCharacteristicAsync(Guid characteristicId, CancellationToken ct = default) =>
            Task.FromException<WftnpReadCharacteristicResponse>(Unsupported());

        public Task WriteCharacteristicAsync(Guid characteristicId, byte[] data, CancellationToken ct = default) => Task.FromException(Unsupported());

        public Task EnableNotificationsAsync(Guid characteristicId, bool enable, CancellationToken ct = default) => Task.FromException(Unsupported());

        /// <summary>
        /// Each call builds a new exception, so each faulted task carries its own.
        /// </summary>
        private static NotSupportedException Unsupported() => new NotSupportedException("The Wi-Fi trainer protocol is not part of this build");

        public void Disconnect() => tcpClient.Disconnect();

        public void SetUnavailableStatus() => tcpClient.SetUnavailableStatus();

        public void SetNewEndpoint(string ip, int port) => tcpClient.SetNewEndpoint(ip, port);

        /// <summary>
        /// The handler is removed before the TCP client is disposed, so no status change raised
        /// during teardown reaches this client's listeners.
        /// </summary>
        public void Dispose()
        {
            tcpClient.StatusChanged -= OnTcpStatusChanged;
            tcpClient.Dispose();
        }
    }
}
