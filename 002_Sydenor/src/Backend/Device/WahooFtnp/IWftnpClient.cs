/*
 * Client for a TCP protocol that exposes BLE-style services and characteristics: connect to an
 * endpoint, discover services and characteristics, then read, write and toggle notifications by
 * Guid, with notifications and connection status delivered through events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Device.WahooFtnp.Tcp.Model;
using Sydenor.Backend.Network.Tcp.Model;

namespace Sydenor.Backend.Device.WahooFtnp
{
    public interface IWftnpClient : IDisposable
    {
        event EventHandler<WftnpCharacteristicNotificationEventArgs> CharacteristicNotificationReceived;

        event EventHandler<TcpClientStatusEventArgs> StatusChanged;

        Task ConnectAsync(string ip, int port, CancellationToken ct = default);

        Task<Guid[]> GetServicesAsync(CancellationToken ct = default);

        Task<ServiceCharacteristicsResponse> GetServiceCharacteristicsAsync(Guid serviceId, CancellationToken ct = default);

        Task<WftnpReadCharacteristicResponse> ReadCharacteristicAsync(Guid characteristicId, CancellationToken ct = default);

        Task WriteCharacteristicAsync(Guid characteristicId, byte[] data, CancellationToken ct = default);

        /// <summary>
        /// One method both enables and disables notifications, chosen by the enable flag.
        /// </summary>
        Task EnableNotificationsAsync(Guid characteristicId, bool enable, CancellationToken ct = default);

        void Disconnect();

        void SetUnavailableStatus();

        void SetNewEndpoint(string ip, int port);
    }
}
