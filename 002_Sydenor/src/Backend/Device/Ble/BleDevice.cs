/*
 * Represents one BLE peripheral as a device whose samples and commands come from the standard
 * services it exposes. The constructor starts the chain at once. Connect asks the radio to
 * connect, OnConnected asks for the services, and OnServicesDiscovered builds a service object for
 * each known id, hooks its values into RecordValue and starts it. Each service reports its state
 * back through OnServiceStateChanged, and UpdateConnectionStatus turns the set of service states
 * into the device's connection status. A disconnect or Dispose releases every service and empties
 * the list, so the list only ever holds the objects of the current connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Ble.Csc;
using Sydenor.Backend.Device.Ble.CyclingPower;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HeartRate;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Rsc;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Zwift;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// A BLE device. It connects as soon as it is created, discovers its services and builds the
    /// service objects it knows; their values become its samples and their commands its commands.
    /// </summary>
    public partial class BleDevice : BaseDevice
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        protected readonly IBleHwInterface hwInterface;
        /// <summary>
        /// Filled only by OnServicesDiscovered and emptied by ReleaseServices. Its order is the
        /// discovery order, which decides the winner in GetBestServiceForSourceType and
        /// SendCommand.
        /// </summary>
        private readonly List<BleService> services = new();
        /// <summary>
        /// Kept so that dispose can disconnect the same peripheral Connect used; it stays null when
        /// LoadPeripheral gives none.
        /// </summary>
        private BlePeripheralInfo peripheral;

        public BleDevice(DeviceInfo deviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, IEventAggregator messenger = null)
            : base(deviceInfo, settings, messenger)
        {
            this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));
            // Connecting starts inside the constructor, so the caller gets a device that is
            // already Connecting, or unchanged if no peripheral could be loaded.
            Connect();
        }

        public IReadOnlyList<BleService> Services => services;

        /// <summary>
        /// Only ready services count, so commands appear one by one as services finish starting.
        /// </summary>
        public override CommandType SupportedCommands =>
            services.Where(s => s.IsReady).Aggregate(CommandType.None, (types, s) => types | s.SupportedCommands);

        /// <summary>
        /// Unlike commands, every service counts here whether ready or not, on top of the types
        /// DeviceInfo already declares.
        /// </summary>
        public override DeviceSourceType SupportedSourceTypes =>
            services.Aggregate(DeviceInfo.SupportedSourceTypes, (types, s) => types | s.SupportedSourceTypes);

        /// <summary>
        /// Union drops duplicates, so Power declared by both a cycling power and a fitness machine
        /// service is listed once.
        /// </summary>
        public override IEnumerable<SydenorAttribute> SupportedAttributes =>
            DeviceInfo.SupportedAttributes.Union(services.SelectMany(s => s.SupportedAttributes));

        public ZwiftDeviceType GetDeviceType() => ZwiftUtils.GetDeviceType(DeviceInfo.ManufacturerData);

        /// <summary>
        /// The first ready service that supplies the source type, else the first that declares it.
        /// </summary>
        public BleService GetBestServiceForSourceType(DeviceSourceType sourceType)
        {
            // A service that declares several types matches any one of them.
            var candidates = services.Where(s => s.SupportedSourceTypes.HasFlag(sourceType)).ToList();
            // A service that is not ready is still returned when nothing ready matches, so the
            // caller may get a service that is still discovering or has failed.
            return candidates.FirstOrDefault(s => s.IsReady) ?? candidates.FirstOrDefault();
        }

        public T GetService<T>() where T : class => services.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Hands the command to the first ready service that supports it.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            // Commands are refused while connecting or after a disconnect, before any service is
            // asked.
            if (command == null || Disposed || !IsConnected)
            {
                return false;
            }

            // When two ready services support the same type, discovery order decides. The result
            // is false when no service supports the type or the chosen service refuses the
            // command.
            var service = services.FirstOrDefault(s => s.IsReady && s.SupportsCommand(command.Type));
            return service != null && service.SendCommand(command);
        }

        /// <summary>
        /// The last connect failed because the BLE connection limit was reached.
        /// </summary>
        public bool OutOfChannelConnectFail { get; private set; }

        public bool RequiresStartTrainingSession() => SupportsCommands(CommandType.StartTraining);

        /// <summary>
        /// Virtual so that a subclass can supply the peripheral. Returning null makes Connect do
        /// nothing and leaves the status unchanged.
        /// </summary>
        protected virtual BlePeripheralInfo LoadPeripheral(DeviceInfo info) => new(info.Address, info.Name);

        private void Connect()
        {
            peripheral = LoadPeripheral(DeviceInfo);
            if (peripheral == null)
            {
                return;
            }

            ConnectionStatus = DeviceConnectionStatus.Connecting;
            hwInterface.ConnectPeripheral(peripheral, OnConnected, OnDisconnected);
        }

        private void OnConnected(IBleHwInterface source, BlePeripheralInfo info, BleResponse response)
        {
            // A connect answer that arrives after dispose is ignored, so no services are built on
            // a disposed device.
            if (Disposed)
            {
                return;
            }

            // Written on every connect answer, so a later success clears a flag left by an earlier
            // limit failure.
            OutOfChannelConnectFail = response.Error == BleHwInterfaceErrorCodes.CBErrorConnectionLimitReached;
            if (!response.IsSuccess)
            {
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                return;
            }

            // The status stays Connecting until the services have been built and have settled.
            hwInterface.DiscoverServices(info, OnServicesDiscovered);
        }

        private void OnDisconnected(IBleHwInterface source, BlePeripheralInfo info, BleResponse response)
        {
            // Services are released even after dispose; only the status update is skipped then.
            ReleaseServices();
            if (!Disposed)
            {
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
            }
        }

        private void OnServicesDiscovered(IBleHwInterface source, BleResponse<List<BleServiceInfo>> response)
        {
            // A failed discovery or a missing list leaves the device Disconnected with no
            // services.
            if (Disposed || !response.IsSuccess || response.Data == null)
            {
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                return;
            }

            foreach (var serviceInfo in response.Data)
            {
                var service = CreateService(serviceInfo);
                if (service == null)
                {
                    continue;
                }

                // Hooked before Start, so values recorded as soon as the service starts still
                // reach RecordValue.
                service.ValueRecorded += OnServiceValueRecorded;
                services.Add(service);
                service.Start();
            }

            // If no id was known, the list is empty and the status becomes Disconnected. Otherwise
            // the status waits while any service is still discovering.
            UpdateConnectionStatus();
        }

        /// <summary>
        /// The service object for a known service id: a standard service, else a vendor one;
        /// services the app does not use give null.
        /// </summary>
        private BleService CreateService(BleServiceInfo info)
        {
            // Standard services are matched by exact id, in this order. One object is made per
            // discovered entry, so a peripheral that lists a service twice gets two objects.
            var id = info.Id;
            if (id == BleApi.Services.HeartRate)
                return new HeartRateService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            if (id == BleApi.Services.CyclingPower)
                return new CyclingPowerService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            if (id == BleApi.Services.Csc)
                return new CscService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            if (id == BleApi.Services.FitnessMachine)
                return new FtmsService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            if (id == BleApi.Services.Rsc)
                return new RscService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);

            // This stays null, and the service is skipped, unless the partial CreateVendorService
            // sets it.
            BleService service = null;
            CreateVendorService(info, ref service);
            return service;
        }

        partial void CreateVendorService(BleServiceInfo info, ref BleService service);

        private void OnServiceStateChanged(BleService service, ServiceState state)
        {
            // A failed service is only logged; the device stays connected as long as another
            // service is ready.
            if (state == ServiceState.Failed)
            {
                Log.Warn("[{Device}] Service failed", service.ServiceInfo.ToLogObject());
            }

            UpdateConnectionStatus();
        }

        private void OnServiceCapabilitiesUpdated(BleService service)
        {
            // Listeners are told the device changed so they can read SupportedCommands again, for
            // example after a trainer grants control. Nothing is sent when there is no messenger.
            messenger?.PublishOnBackgroundThread(new Messages.DeviceInfoChangedMessage(DeviceInfo));
        }

        private void OnServiceValueRecorded(BleService service, SydenorAttribute attribute, double value)
        {
            RecordValue(attribute, value);
        }

        /// <summary>
        /// Connected once no service is still discovering and at least one is ready.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            // Waiting while any service is still discovering keeps the status at Connecting.
            // Without this, the first service to settle in a failed state would flip the device to
            // Disconnected too early.
            if (Disposed || services.Any(s => s.State == ServiceState.Discovering))
            {
                return;
            }

            // Example: heart rate ready and cycling power failed gives Connected; all services
            // failed gives Disconnected.
            ConnectionStatus = services.Any(s => s.IsReady) ? DeviceConnectionStatus.Connected : DeviceConnectionStatus.Disconnected;
        }

        private void ReleaseServices()
        {
            foreach (var service in services)
            {
                // Unhooked before Release, so a released service can no longer feed samples into
                // the device.
                service.ValueRecorded -= OnServiceValueRecorded;
                service.Release();
            }

            services.Clear();
        }

        protected override void DoDisposeManaged()
        {
            ReleaseServices();
            // A disposed radio is not called, and a disconnect is asked for only if Connect got a
            // peripheral.
            if (peripheral != null && !hwInterface.IsDisposed)
            {
                hwInterface.DisconnectPeripheral(peripheral);
            }

            base.DoDisposeManaged();
        }
    }
}
