// Stand-in for the platform BLE radio (a device, not rebuilt). It finds, connects and serves the stand-in sensors of
// StandInSensors.cs beside it: a heart rate strap, a power meter, a speed and cadence sensor and a smart trainer, each
// with its standard service, and a Zwift Click remote. Its answers and the sensors' notifications (once a second) come
// one after another off the caller's thread, as a platform's callbacks do. SYDENOR_BLUETOOTH=off starts it switched off, as when the user has
// turned Bluetooth off: nothing is found and nothing connects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Device.Ble.Scan;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    public class BleWinHwInterface : IBleHwInterface
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// GetInterface builds a new instance whenever this one is missing or disposed.
        /// </summary>
        private static BleWinHwInterface instance;

        /// <summary>
        /// Guards the read-then-replace of queue in Post. Without it, two callers, such as the
        /// timer thread and a caller's thread, could chain onto the same task, and their actions
        /// would run side by side instead of in order.
        /// </summary>
        private readonly object gate = new();
        private readonly List<StandInSensor> sensors = StandInSensor.Create();
        /// <summary>
        /// Keyed by peripheral address. Each entry keeps the disconnected callback so that
        /// DisconnectPeripheral can answer through it later.
        /// </summary>
        private readonly Dictionary<string, (BlePeripheralInfo Peripheral, Action<IBleHwInterface, BlePeripheralInfo, BleResponse> Disconnected)> connections = new();
        /// <summary>
        /// Keyed by address and characteristic id, with one notified callback per pair. It is only
        /// read or changed inside queued actions.
        /// </summary>
        private readonly Dictionary<(string, Guid), (BleCharacteristicInfo Characteristic, CharacteristicReadCallback Notified)> subscriptions = new();
        /// <summary>
        /// Its elapsed seconds are passed to every sensor on each Tick.
        /// </summary>
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Random random = new();
        /// <summary>
        /// Fires on a pool thread every second, the first time one second after construction. It
        /// posts Tick instead of running it, so ticks keep their place in the queue order.
        /// </summary>
        private readonly Timer timer;
        /// <summary>
        /// The tail of the queue: each Post chains onto it and replaces it.
        /// </summary>
        private Task queue = Task.CompletedTask;
        /// <summary>
        /// Null when no scan is running. A null Services list matches every sensor in Advertise.
        /// </summary>
        private (List<Guid> Services, Action<IBleHwInterface, BleAdvertisementInfo> Discovered)? scan;

        public static IBleHwInterface GetInterface() => instance is { IsDisposed: false } ? instance : instance = new BleWinHwInterface();

        private BleWinHwInterface()
        {
            // BleState is read once here and never changes. This is why BluetoothStateChangedEvent
            // keeps no handlers.
            BleState = string.Equals(Environment.GetEnvironmentVariable("SYDENOR_BLUETOOTH"), "off", StringComparison.OrdinalIgnoreCase)
                ? BleState.Off : BleState.On;
            timer = new Timer(_ => Post(Tick), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public BleState BleState { get; }
        public bool IsDisposed { get; private set; }

        public event BluetoothStateChangedCallback BluetoothStateChangedEvent { add { } remove { } }
        public event CharacteristicReadCallback CharacteristicReadEvent;
        public event CharacteristicWroteCallback CharacteristicWroteEvent;

        public void ScanForPeripheralsWithServices(List<Guid> services, Action<IBleHwInterface, BleAdvertisementInfo> discovered)
        {
            // This is the only call that fails on the caller's thread; every other call reports
            // NotAvailable through its callback.
            if (BleState != BleState.On)
            {
                throw new UnauthorizedAccessException("Bluetooth is off");
            }

            Post(() =>
            {
                // Advertise runs at once and again on every Tick, so discovered hears of each
                // matching sensor immediately and then every second until StopScan.
                scan = (services, discovered);
                Advertise();
            });
        }

        /// <summary>
        /// Queued like the start, so a scan posted earlier is set first and then cleared.
        /// </summary>
        public void StopScan() => Post(() => scan = null);

        /// <summary>
        /// Runs on the caller's thread. It searches all sensors, connected or not, and gives null
        /// for an unknown address.
        /// </summary>
        public BlePeripheralInfo GetPeripheral(string address) => Find(address)?.Peripheral;

        public void ConnectPeripheral(BlePeripheralInfo peripheral, Action<IBleHwInterface, BlePeripheralInfo, BleResponse> connected,
            Action<IBleHwInterface, BlePeripheralInfo, BleResponse> disconnected)
        {
            Post(() =>
            {
                // On failure only disconnected is called and connected never is.
                if (BleState != BleState.On || Find(peripheral.Address) == null)
                {
                    disconnected?.Invoke(this, peripheral, new BleResponse(BleHwInterfaceErrorCodes.NotAvailable));
                    return;
                }

                // Connecting an address again replaces its entry and its disconnected callback.
                connections[peripheral.Address] = (peripheral, disconnected);
                connected?.Invoke(this, peripheral, new BleResponse());
            });
        }

        public void DisconnectPeripheral(BlePeripheralInfo peripheral)
        {
            Post(() =>
            {
                // An address that is not connected is ignored, and no callback follows.
                if (!connections.Remove(peripheral.Address, out var connection))
                {
                    return;
                }

                // The keys are copied with ToList because the dictionary cannot be changed while
                // its keys are enumerated. Dropping them stops every later notification to this
                // peripheral.
                foreach (var key in subscriptions.Keys.Where(k => k.Item1 == peripheral.Address).ToList())
                {
                    subscriptions.Remove(key);
                }

                // Called with a success response after the subscriptions are gone.
                connection.Disconnected?.Invoke(this, connection.Peripheral, new BleResponse());
            });
        }

        public void DiscoverServices(BlePeripheralInfo peripheral, Action<IBleHwInterface, BleResponse<List<BleServiceInfo>>> discovered)
        {
            // An address that is not connected gives NotAvailable with null data.
            Post(() => discovered?.Invoke(this, Connected(peripheral.Address) is { } sensor
                ? new BleResponse<List<BleServiceInfo>>(sensor.Services.Select(s => new BleServiceInfo(peripheral, s.Id)).ToList())
                : new BleResponse<List<BleServiceInfo>>(null, BleHwInterfaceErrorCodes.NotAvailable)));
        }

        public void DiscoverCharacteristics(BleServiceInfo service, Action<IBleHwInterface, BleResponse<List<BleCharacteristicInfo>>> discovered)
        {
            Post(() => discovered?.Invoke(this, Connected(service.Peripheral.Address)?.Services.FirstOrDefault(s => s.Id == service.Id).Characteristics is { } ids
                ? new BleResponse<List<BleCharacteristicInfo>>(ids.Select(id => new BleCharacteristicInfo(service, id)).ToList())
                : new BleResponse<List<BleCharacteristicInfo>>(null, BleHwInterfaceErrorCodes.NotAvailable)));
        }

        public void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback read)
        {
            Post(() =>
            {
                // A null value means the peripheral is not connected or the sensor has nothing for
                // the id. Either way the response is NotAvailable.
                var value = Connected(characteristic.Peripheral.Address)?.Read(characteristic.Id);
                var response = new BleResponse<byte[]>(value, value == null ? BleHwInterfaceErrorCodes.NotAvailable : null);
                read?.Invoke(this, characteristic, response);
                // The shared event gets the same response object after the direct callback.
                CharacteristicReadEvent?.Invoke(this, characteristic, response);
            });
        }

        /// <summary>
        /// The sensor's answers to a write, if any, follow as notifications (the control point's
        /// indication, the Zwift handshake's reply on Tx).
        /// </summary>
        public void WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType type, CharacteristicWroteCallback wrote)
        {
            Post(() =>
            {
                var answer = Connected(characteristic.Peripheral.Address)?.Write(characteristic.Id, data);
                var response = new BleResponse<BleCharacteristicWriteType>(type, answer == null ? BleHwInterfaceErrorCodes.NotAvailable : null);
                wrote?.Invoke(this, characteristic, response);
                CharacteristicWroteEvent?.Invoke(this, characteristic, response);
                // Write's answers are delivered in the same queued step after the wrote callback,
                // before any later-posted call. Notify passes them on only when that
                // characteristic has a subscription, so other answers are dropped.
                foreach (var (notified, value) in answer ?? Array.Empty<(Guid, byte[])>())
                {
                    Notify(characteristic.Peripheral.Address, notified, value);
                }
            });
        }

        public void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicSubscribedCallback subscribed, CharacteristicReadCallback notified, bool forceNotification)
        {
            Post(() =>
            {
                var sensor = Connected(characteristic.Peripheral.Address);
                // Only characteristics the sensor lists can be subscribed.
                if (sensor == null || !sensor.Characteristics.Contains(characteristic.Id))
                {
                    subscribed?.Invoke(this, characteristic, new BleResponse(BleHwInterfaceErrorCodes.NotAvailable));
                    return;
                }

                // Subscribing again replaces the earlier notified callback.
                subscriptions[(characteristic.Peripheral.Address, characteristic.Id)] = (characteristic, notified);
                subscribed?.Invoke(this, characteristic, new BleResponse());
            });
        }

        public void Dispose()
        {
            // Actions posted before this but not yet run are skipped by the check in Post. The
            // static instance is left in place, and GetInterface replaces it.
            IsDisposed = true;
            timer.Dispose();
        }

        private StandInSensor Find(string address) => sensors.FirstOrDefault(s => s.Peripheral.Address == address);

        /// <summary>
        /// A null address gives null before ContainsKey is reached, because ContainsKey throws on a
        /// null key.
        /// </summary>
        private StandInSensor Connected(string address) => address != null && connections.ContainsKey(address) ? Find(address) : null;

        private void Tick()
        {
            var seconds = clock.Elapsed.TotalSeconds;
            foreach (var sensor in sensors)
            {
                // Every sensor advances each second whether it is connected or not. Only connected
                // sensors with a matching subscription pass their values on.
                foreach (var (characteristic, value) in sensor.Tick(seconds))
                {
                    if (connections.ContainsKey(sensor.Peripheral.Address))
                    {
                        Notify(sensor.Peripheral.Address, characteristic, value);
                    }
                }
            }

            Advertise();
        }

        private void Advertise()
        {
            if (scan is not { } current)
            {
                return;
            }

            // When Services is given, a sensor matches if it has at least one listed service, so
            // an empty list matches none.
            foreach (var sensor in sensors.Where(s => current.Services == null || s.Services.Any(service => current.Services.Contains(service.Id))))
            {
                // random.Next(-8, 9) gives -8 to 8, so the signal strength lies between -68 and
                // -52.
                current.Discovered?.Invoke(this, new BleAdvertisementInfo(sensor.Peripheral, -60 + random.Next(-8, 9), true,
                    sensor.Services.Select(service => service.Id).ToList(), sensor.ManufacturerData));
            }
        }

        private void Notify(string address, Guid characteristic, byte[] value)
        {
            // Notifications also go out on CharacteristicReadEvent, so listeners of that event see
            // them as reads.
            if (subscriptions.TryGetValue((address, characteristic), out var subscription))
            {
                var response = new BleResponse<byte[]>(value);
                subscription.Notified?.Invoke(this, subscription.Characteristic, response);
                CharacteristicReadEvent?.Invoke(this, subscription.Characteristic, response);
            }
        }

        /// <summary>
        /// Runs the call on the radio's queue after every earlier one; a failing callback is logged
        /// and the queue goes on.
        /// </summary>
        private void Post(Action action)
        {
            lock (gate)
            {
                // ContinueWith runs after the previous step whether it failed or not, on the
                // default scheduler. The steps run one at a time, on pool threads.
                queue = queue.ContinueWith(_ =>
                {
                    // Checked when the step runs, not when it is posted.
                    if (IsDisposed)
                    {
                        return;
                    }

                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Log.Warn(e, "BLE radio stand-in: a callback failed: {Message}", e.Message);
                    }
                }, TaskScheduler.Default);
            }
        }
    }
}
