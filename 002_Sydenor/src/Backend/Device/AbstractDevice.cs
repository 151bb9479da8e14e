/*
 * Base of every device a device set can hold, whether a single device or a wrapper over several.
 * Most members derive from SourceDevices: name, supported types and attributes, connection and
 * signal status, and command routing all aggregate or pick from that list. Subclasses feed
 * measurements through RecordSample, which stores the latest sample per attribute and raises
 * SampleChanged. Dispose runs the managed and then the unmanaged hook, once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Anything a device set can hold: a device, or a wrapper that adds behaviour to devices. It
    /// keeps the latest sample per attribute and reports each new one.
    /// </summary>
    public abstract class AbstractDevice : ISampleSource, ISourceDevice, IDisposable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        protected readonly IEventAggregator messenger;
        /// <summary>
        /// Holds only the latest sample per attribute; a new sample for the same attribute replaces
        /// the old one.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new();
        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;

        protected AbstractDevice(IDeviceEnvironment settings, IEventAggregator messenger)
        {
            EnvironmentSettings = settings;
            // A null messenger is replaced by the aggregator resolved through Caliburn.Micro's
            // IoC, so IoC must be set up before a device is built without one.
            this.messenger = messenger ?? IoC.Get<IEventAggregator>();
        }

        public event EventHandler<TrainingSample> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        protected IDeviceEnvironment EnvironmentSettings { get; }

        public bool Disposed { get; private set; }

        public abstract SourceDeviceType Type { get; }

        /// <summary>
        /// Null when there are no source devices.
        /// </summary>
        public virtual string Name => SourceDevices.FirstOrDefault()?.Name;

        public abstract IEnumerable<BaseDevice> SourceDevices { get; }

        /// <summary>
        /// ORs the flags of all source devices; a power meter and a heart rate strap together give
        /// CyclingPower | HeartRate, and an empty list gives None.
        /// </summary>
        public virtual DeviceSourceType SupportedSourceTypes =>
            SourceDevices.Aggregate(DeviceSourceType.None, (types, device) => types | device.SupportedSourceTypes);

        public virtual IEnumerable<SydenorAttribute> SupportedAttributes => SourceDevices.SelectMany(d => d.SupportedAttributes).Distinct();

        /// <summary>
        /// The Any check is needed because All is true on an empty list; without it, a wrapper with
        /// no devices would count as connected.
        /// </summary>
        public virtual bool IsConnected => SourceDevices.Any() && SourceDevices.All(d => d.IsConnected);

        /// <summary>
        /// Copied to an array, so callers enumerate a snapshot while new samples keep arriving.
        /// </summary>
        public IEnumerable<TrainingSample> CurrentValues => values.Values.ToArray();

        /// <summary>
        /// The default value of TrainingSample when no sample of that attribute has been recorded
        /// yet.
        /// </summary>
        public TrainingSample CurrentValue(SydenorAttribute attribute) => values.GetValueOrDefault(attribute);

        /// <summary>
        /// Distinct drops entries whose info data compare equal, such as one device listed twice.
        /// </summary>
        public List<DeviceInfoData> ToSourceDevicesData() => SourceDevices.Select(d => d.DeviceInfo.ToData()).Distinct().ToList();

        public SourceDeviceData ToData() => SourceDeviceData.From(this);

        /// <summary>
        /// Keeps the sample as the attribute's latest and tells the listeners.
        /// </summary>
        protected void RecordSample(TrainingSample sample)
        {
            // Keyed by sample.Type, so a second heart rate sample overwrites the first before
            // listeners hear of it.
            values[sample.Type] = sample;
            // The value is stored first, so a listener that calls CurrentValue already sees this
            // sample; this device is the sender.
            ExceptionUtils.SafeInvoke(sampleChanged, new object[] { this, sample }, Log);
        }

        public void Dispose()
        {
            // Repeated calls return here, so the hooks run at most once.
            if (Disposed)
            {
                return;
            }

            // Set before the hooks, so a hook that leads back to Dispose returns at once.
            Disposed = true;
            DoDisposeManaged();
            DoDisposeUnmanaged();
            // Keeps a subclass finalizer from running after an explicit dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides should call the base; BaseDevice uses this hook to move itself to Released.
        /// </summary>
        protected virtual void DoDisposeManaged()
        {
        }

        protected virtual void DoDisposeUnmanaged()
        {
        }

        /// <summary>
        /// Connected when the device is; otherwise the first source device's status that is not Connected.
        /// </summary>
        public DeviceConnectionStatus ConnectionStatus => IsConnected ? DeviceConnectionStatus.Connected
            : SourceDevices.Select(d => d.ConnectionStatus).FirstOrDefault(s => s != DeviceConnectionStatus.Connected, DeviceConnectionStatus.Disconnected);

        /// <summary>
        /// The first non-null strength in source order; null when no source device reports one.
        /// </summary>
        public virtual SignalStrength SignalStrength => SourceDevices.Select(d => d.SignalStrength).FirstOrDefault(s => s != null);

        public virtual bool SupportsCommands(Commands.CommandType type) => SourceDevices.Any(d => d.SupportsCommands(type));

        /// <summary>
        /// Sent to the first source device that takes the command.
        /// </summary>
        public virtual bool SendCommand(Commands.Command command) =>
            command != null && (SourceDevices.FirstOrDefault(d => d.SupportsCommands(command.Type))?.SendCommand(command) ?? false);
    }
}
