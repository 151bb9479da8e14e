/*
 * Presents a network trainer client as a BLE hardware interface, so BLE device code can run over
 * it. Each hardware call starts a client task, and Run waits on it before posting the success or
 * failure callback to the UI thread. Read and write results also raise CharacteristicReadEvent and
 * CharacteristicWroteEvent. Subscriptions are kept by characteristic ID, and client notifications
 * are posted to the UI thread and delivered to the matching subscriber. Scanning does nothing,
 * peripherals are made on demand from their address, and disposing reports the interface as
 * unavailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.WahooFtnp.Tcp.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.WahooFtnp
{
    /// <summary>
    /// Lets the BLE device and service code drive a network trainer: each hardware call becomes a
    /// call on the WFTNP client, and its answer comes back on the UI thread as the BLE callback.
    /// The peripheral address is the trainer's "ip:port".
    /// </summary>
    public class WftnpBleHwInterfaceWrapper : IBleHwInterface
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IWftnpClient client;
        private readonly IPlatformProvider platformProvider;
        /// <summary>
        /// Caches one BlePeripheralInfo per address, so repeated lookups return the same object.
        /// </summary>
        private readonly Dictionary<string, BlePeripheralInfo> peripherals = new Dictionary<string, BlePeripheralInfo>();
        /// <summary>
        /// Maps a characteristic ID to what a notification for it needs: the characteristic to
        /// report and the callback to call.
        /// </summary>
        private readonly Dictionary<Guid, (BleCharacteristicInfo Characteristic, CharacteristicReadCallback Notified)> subscriptions =
            new Dictionary<Guid, (BleCharacteristicInfo, CharacteristicReadCallback)>();

        public WftnpBleHwInterfaceWrapper(IWftnpClient client, IPlatformProvider platformProvider)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.platformProvider = platformProvider ?? throw new ArgumentNullException(nameof(platformProvider));
            this.client.CharacteristicNotificationReceived += OnNotification;
        }

        /// <summary>
        /// Only Dispose changes this state; until then it is always On.
        /// </summary>
        public BleState BleState => IsDisposed ? BleState.Unavailable : BleState.On;

        public bool IsDisposed { get; private set; }

        public event BluetoothStateChangedCallback BluetoothStateChangedEvent;
        public event CharacteristicReadCallback CharacteristicReadEvent;
        public event CharacteristicWroteCallback CharacteristicWroteEvent;

        public BlePeripheralInfo GetPeripheral(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            if (!peripherals.TryGetValue(address, out var peripheral))
            {
                // A new peripheral is made from the address alone, which is passed for both
                // constructor arguments.
                peripheral = new BlePeripheralInfo(address, address);
                peripherals[address] = peripheral;
            }
            return peripheral;
        }

        /// <summary>
        /// Network trainers are found by service discovery, not by a radio scan.
        /// </summary>
        public void ScanForPeripheralsWithServices(List<Guid> services, Action<IBleHwInterface, BleAdvertisementInfo> discovered)
        {
        }

        public void StopScan()
        {
        }

        public void ConnectPeripheral(BlePeripheralInfo peripheral, Action<IBleHwInterface, BlePeripheralInfo, BleResponse> connected,
            Action<IBleHwInterface, BlePeripheralInfo, BleResponse> disconnected)
        {
            var address = peripheral?.Address ?? string.Empty;
            // The port follows the last colon, so host:80 splits into host and port 80. A missing
            // colon, a colon at the start, or a port that is not a number fails.
            var separator = address.LastIndexOf(':');
            if (separator <= 0 || !int.TryParse(address.Substring(separator + 1), out var port))
            {
                Log.Warn("Wftnp peripheral has no endpoint: {Address}", address);
                // A parse failure is reported through the connected callback with NotAvailable;
                // this method never calls the disconnected callback.
                connected?.Invoke(this, peripheral, new BleResponse(BleHwInterfaceErrorCodes.NotAvailable));
                return;
            }
            Run(client.ConnectAsync(address.Substring(0, separator), port),
                () => connected?.Invoke(this, peripheral, new BleResponse()),
                () => connected?.Invoke(this, peripheral, new BleResponse(BleHwInterfaceErrorCodes.NotAvailable)));
        }

        public void DisconnectPeripheral(BlePeripheralInfo peripheral)
        {
            // Clears every subscription, so later notifications are ignored until characteristics
            // are subscribed again. The peripheral argument plays no part, since one client serves
            // any peripheral.
            subscriptions.Clear();
            client.Disconnect();
        }

        public void DiscoverServices(BlePeripheralInfo peripheral, Action<IBleHwInterface, BleResponse<List<BleServiceInfo>>> discovered)
        {
            var task = client.GetServicesAsync();
            // task.Result is read only in the success branch, which Run chooses only when the task
            // ran to completion, so reading it there neither blocks nor throws.
            Run(task,
                () => discovered?.Invoke(this, new BleResponse<List<BleServiceInfo>>(task.Result.Select(id => new BleServiceInfo(peripheral, id)).ToList())),
                () => discovered?.Invoke(this, new BleResponse<List<BleServiceInfo>>(null, BleHwInterfaceErrorCodes.NotAvailable)));
        }

        public void DiscoverCharacteristics(BleServiceInfo service, Action<IBleHwInterface, BleResponse<List<BleCharacteristicInfo>>> discovered)
        {
            var task = client.GetServiceCharacteristicsAsync(service.Id);
            Run(task,
                () => discovered?.Invoke(this, new BleResponse<List<BleCharacteristicInfo>>(
                    task.Result.Characteristics.Keys.Select(id => new BleCharacteristicInfo(service, id)).ToList())),
                () => discovered?.Invoke(this, new BleResponse<List<BleCharacteristicInfo>>(null, BleHwInterfaceErrorCodes.NotAvailable)));
        }

        public void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback read)
        {
            var task = client.ReadCharacteristicAsync(characteristic.Id);
            // A read result, success or failure, goes first to the caller's callback and then to
            // CharacteristicReadEvent.
            Run(task,
                () => Read(characteristic, new BleResponse<byte[]>(task.Result.Data), read),
                () => Read(characteristic, new BleResponse<byte[]>(null, BleHwInterfaceErrorCodes.NotAvailable), read));
        }

        public void WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType type, CharacteristicWroteCallback wrote)
        {
            Run(client.WriteCharacteristicAsync(characteristic.Id, data),
                () => Wrote(characteristic, new BleResponse<BleCharacteristicWriteType>(type), wrote),
                () => Wrote(characteristic, new BleResponse<BleCharacteristicWriteType>(type, BleHwInterfaceErrorCodes.NotAvailable), wrote));
        }

        public void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicSubscribedCallback subscribed, CharacteristicReadCallback notified, bool forceNotification)
        {
            // The entry is stored before notifications are enabled, so a notification arriving
            // while the request is in flight is already delivered. A failure removes the entry
            // again. Subscribing the same characteristic twice replaces the earlier callback.
            subscriptions[characteristic.Id] = (characteristic, notified);
            Run(client.EnableNotificationsAsync(characteristic.Id, true),
                () => subscribed?.Invoke(this, characteristic, new BleResponse()),
                () =>
                {
                    subscriptions.Remove(characteristic.Id);
                    subscribed?.Invoke(this, characteristic, new BleResponse(BleHwInterfaceErrorCodes.NotAvailable));
                });
        }

        private void OnNotification(object sender, WftnpCharacteristicNotificationEventArgs e)
        {
            // The lookup runs on the UI thread, so an entry removed by a failed subscription or a
            // disconnect before the post runs stops delivery.
            platformProvider.BeginOnUIThread(() =>
            {
                if (subscriptions.TryGetValue(e.CharacteristicId, out var subscription))
                {
                    Read(subscription.Characteristic, new BleResponse<byte[]>(e.Data), subscription.Notified);
                }
            });
        }

        private void Read(BleCharacteristicInfo characteristic, BleResponse<byte[]> response, CharacteristicReadCallback read)
        {
            read?.Invoke(this, characteristic, response);
            CharacteristicReadEvent?.Invoke(this, characteristic, response);
        }

        private void Wrote(BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response, CharacteristicWroteCallback wrote)
        {
            wrote?.Invoke(this, characteristic, response);
            CharacteristicWroteEvent?.Invoke(this, characteristic, response);
        }

        /// <summary>
        /// Waits for the client call and reports success or failure on the UI thread.
        /// </summary>
        private void Run(Task task, Action onSuccess, Action onFailure)
        {
            // The continuation runs whether the task succeeded, faulted or was cancelled. A
            // cancelled task takes onFailure without being logged, because only faulted tasks are
            // logged.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Log.Warn(t.Exception?.GetBaseException(), "Wftnp call failed");
                }
                platformProvider.BeginOnUIThread(t.Status == TaskStatus.RanToCompletion ? onSuccess : onFailure);
            });
        }

        public void Dispose()
        {
            // Repeat calls return at once. The client is only unhooked here, not disconnected or
            // disposed.
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            client.CharacteristicNotificationReceived -= OnNotification;
            subscriptions.Clear();
            // Listeners learn of the end through BluetoothStateChangedEvent with Unavailable,
            // which matches the BleState now reported.
            BluetoothStateChangedEvent?.Invoke(this, BleState.Unavailable);
        }
    }
}
