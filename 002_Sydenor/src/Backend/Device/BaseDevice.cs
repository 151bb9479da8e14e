/*
 * Base for a device reached over one interface. It is its own single source device, so the
 * aggregated members of AbstractDevice reduce to this device's info. Setting DeviceInfo, or
 * changing ConnectionStatus, publishes a message on a background thread, and status changes also
 * raise ConnectionStatusChanged. Subclasses record measurements with RecordValue, which stamps
 * each one with the clock's current time.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// One physical device on one interface. Its info, connection status and measured values are
    /// published as they change.
    /// </summary>
    public abstract class BaseDevice : AbstractDevice
    {
        /// <summary>
        /// Never null, because the constructor and the setter both throw on null.
        /// </summary>
        private DeviceInfo deviceInfo;
        /// <summary>
        /// Starts as Disconnected, so the first move to any other status is announced.
        /// </summary>
        private DeviceConnectionStatus connectionStatus = DeviceConnectionStatus.Disconnected;

        protected BaseDevice(DeviceInfo deviceInfo, IDeviceEnvironment settings, IEventAggregator messenger = null)
            : base(settings, messenger)
        {
            this.deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
        }

        public event EventHandler<DeviceConnectionStatus> ConnectionStatusChanged;

        public DeviceInfo DeviceInfo
        {
            get => deviceInfo;
            protected set
            {
                deviceInfo = value ?? throw new ArgumentNullException(nameof(value));
                // Published on every set, even when the new info equals the old.
                messenger?.PublishOnBackgroundThread(new DeviceInfoChangedMessage(value));
            }
        }

        public override string Name => DeviceInfo.Name;

        public string Address => DeviceInfo.Address;

        public DeviceHwData DeviceHwData { get; } = new();

        public override SourceDeviceType Type => SourceDeviceType.SimpleDevice;

        /// <summary>
        /// A new one-element array on each call, so the base members that query SourceDevices see
        /// just this device.
        /// </summary>
        public override IEnumerable<BaseDevice> SourceDevices => new[] { this };

        public override DeviceSourceType SupportedSourceTypes => DeviceInfo.SupportedSourceTypes;

        public override IEnumerable<SydenorAttribute> SupportedAttributes => DeviceInfo.SupportedAttributes;

        public virtual CommandType SupportedCommands => CommandType.None;

        /// <summary>
        /// Null, so a wrapper's SignalStrength skips this device unless a subclass overrides this.
        /// </summary>
        public override SignalStrength SignalStrength => null;

        /// <summary>
        /// Hides the base property instead of overriding it; the base computation still agrees,
        /// because IsConnected follows this status and the base reads this property from each
        /// source device.
        /// </summary>
        public new DeviceConnectionStatus ConnectionStatus
        {
            get => connectionStatus;
            protected set
            {
                // Setting the same value does nothing: no event and no message.
                if (connectionStatus == value)
                {
                    return;
                }

                connectionStatus = value;
                // The event is raised first, then the background message.
                ConnectionStatusChanged?.Invoke(this, value);
                messenger?.PublishOnBackgroundThread(new DeviceConnectionStatusChangedMessage(this));
            }
        }

        public override bool IsConnected => ConnectionStatus == DeviceConnectionStatus.Connected;

        /// <summary>
        /// True when the device accepts every command of the given set.
        /// </summary>
        public override bool SupportsCommands(CommandType type) => type != CommandType.None && (SupportedCommands & type) == type;

        /// <summary>
        /// False when the device cannot take the command now; the command's action is not run then.
        /// </summary>
        public abstract override bool SendCommand(Command command);

        /// <summary>
        /// Wraps the value in a TrainingSample stamped with Clock.Now and stores it through
        /// RecordSample, which raises SampleChanged.
        /// </summary>
        protected void RecordValue(SydenorAttribute attribute, double value)
        {
            RecordSample(new TrainingSample(attribute, value, Clock.Now));
        }

        protected override void DoDisposeManaged()
        {
            // Moving to Released during Dispose announces through the event and the messenger that
            // the device is gone, before the base hook runs.
            ConnectionStatus = DeviceConnectionStatus.Released;
            base.DoDisposeManaged();
        }

        public override string ToString() => $"{GetType().Name} {DeviceInfo}";
    }
}
