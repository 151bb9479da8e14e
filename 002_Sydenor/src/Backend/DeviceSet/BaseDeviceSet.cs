/*
 * Keeps a map from source-type slots to devices, caches the latest accepted sample for each
 * attribute from those devices, and raises events when a sample is accepted or the mapping
 * changes. Subclasses route SetSource through DoSetSource, which checks support, releases a
 * replaced wrapper and stores the device through SetSourceInternal. SetSourceInternal empties the
 * old slot and its cached values, adds the new device, and raises DeviceSetChanged. A device is
 * subscribed to once, however many slots it fills, and is unsubscribed only when it leaves the
 * last one. A sample is kept only if it comes from the device mapped to the slot that
 * MapToSampleSourceType gives for its attribute, and only if the validator accepts it at the
 * current clock time. With SetMultipleSources on, the underlying devices of a newly set source are
 * also offered to empty slots through the SetNullSources hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Logging;
using NLog;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.DeviceSet
{
    public abstract class BaseDeviceSet : ISampleSource, ISourceDevice, IDeviceSourceTypeProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// One device may fill several slots, so the same value can appear under more than one key.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, AbstractDevice> sampleSourceMapping =
            new Dictionary<DeviceSourceType, AbstractDevice>();

        /// <summary>
        /// Holds only attributes for which a sample was accepted, and loses entries when the slot
        /// their attribute maps to is cleared.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values =
            new Dictionary<SydenorAttribute, TrainingSample>();

        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;

        protected WeakEvent<EventHandler<BaseDeviceSet>> deviceSetChanged;

        public event EventHandler<TrainingSample> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        public event EventHandler<BaseDeviceSet> DeviceSetChanged
        {
            add => deviceSetChanged += value;
            remove => deviceSetChanged -= value;
        }

        public abstract SourceDeviceType Type { get; }
        public abstract bool ReadyForTraining { get; }

        /// <summary>
        /// Flattens the underlying devices of every mapped source and removes duplicates, so a
        /// device that fills several slots is listed once.
        /// </summary>
        public virtual IEnumerable<BaseDevice> SourceDevices => sampleSourceMapping.Values
            .SelectMany(s => s.SourceDevices).ToList()
            .Distinct();

        /// <summary>
        /// ToArray takes a snapshot, so callers can enumerate it while new samples replace entries.
        /// </summary>
        public IEnumerable<TrainingSample> CurrentValues => values.Values.ToArray();
        /// <summary>
        /// Lists the attributes that currently have a cached sample, not everything the devices
        /// could report.
        /// </summary>
        public IEnumerable<SydenorAttribute> SupportedAttributes => values.Keys;

        public abstract DeviceSourceType SupportedSourceTypes { get; }

        public bool SetMultipleSources { get; internal set; }

        public AbstractDevice GetSource(DeviceSourceType type)
        {
            return sampleSourceMapping.GetValueOrDefault(type);
        }

        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return values.GetValueOrDefault(attribute);
        }

        /// <summary>
        /// Nothing happens unless the simulator adapter is on; then each underlying device that is
        /// a SimulatorDevice gets the power seed and constant-power flag, and the others are
        /// skipped.
        /// </summary>
        public void UpdateSimulatorSettings(DeviceSetData deviceSetsData)
        {
            if (!deviceSetsData.SimulatorAdapterOn)
            {
                return;
            }

            SourceDevices.ForEach(device =>
            {
                TrySetSimulatorPowerSeed(device, deviceSetsData.SimulatorPower,
                    deviceSetsData.SimulatorConstantPower);
            });
        }

        public List<AbstractDevice> GetSources()
        {
            return sampleSourceMapping.Values.ToList();
        }

        public List<DeviceInfoData> ToSourceDevicesData()
        {
            return GetSources().SelectMany(d => d.ToData().Devices).Distinct().ToList();
        }

        /// <summary>
        /// ORs together the key of each slot holding the device itself or a ResistanceController or
        /// SpeedToPowerDevice wrapping it; for example, a trainer in CyclingPower that is also
        /// wrapped in CyclingControllable gives CyclingPower | CyclingControllable, and an
        /// unassigned device gives None.
        /// </summary>
        public virtual DeviceSourceType GetSourceTypesDeviceIsAssignedTo(AbstractDevice device)
        {
            return sampleSourceMapping
                .Where(pair =>
                    Equals(pair.Value, device) ||
                    pair.Value is ResistanceController controller && Equals(controller.Device, device) ||
                    pair.Value is SpeedToPowerDevice speedToPowerDevice && Equals(speedToPowerDevice.Device,
                        device))
                .Aggregate(DeviceSourceType.None, (current, pair) => current | pair.Key);
        }

        public abstract void SetSource(DeviceSourceType type, AbstractDevice source);

        public abstract bool IsDeviceSetComplete();

        /// <summary>
        /// Does nothing by default; a subclass overrides it to fill empty slots from a newly set
        /// device.
        /// </summary>
        protected virtual void SetNullSources(AbstractDevice device)
        {
        }

        /// <summary>
        /// A null device passes the support check, so passing null clears the slot.
        /// </summary>
        protected void DoSetSource(DeviceSourceType type, AbstractDevice device)
        {
            if (!CanSetAsSource(device, type))
            {
                throw new ArgumentException(
                    "Device " + device.GetType().Name + " not supported by " + GetType().Name + " " +
                    $"to be {type}. Supported: {device.SupportedSourceTypes}, " +
                    $"{string.Join(", ", device.SourceDevices.SelectMany(baseDevice => baseDevice.SupportedAttributes).Distinct())}");
            }

            var oldSource = GetSource(type);
            // The old wrapper is released only if it is being replaced by a different device and
            // fills no other slot, so a wrapper that other slots share stays usable; a null old
            // source is a no-op.
            if (!Equals(oldSource, device) && sampleSourceMapping.Values.Count(s => Equals(s, oldSource)) <= 1)
            {
                (oldSource as WrapperDevice)?.Release();
            }
            SetSourceInternal(device, type);

            // Without SetMultipleSources, or when the slot was cleared, the new device is not used
            // to fill other slots.
            if (!CanSetMultipleSources(device))
            {
                return;
            }

            foreach (var d in device.SourceDevices)
                SetNullSources(d);
        }

        /// <summary>
        /// DeviceSetChanged is raised on every call, including when it clears a slot that was
        /// already empty.
        /// </summary>
        protected void SetSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                RemoveSourceInternal(GetSource(type), type);
            }
            else
            {
                if (sampleSourceMapping.ContainsKey(type))
                {
                    // Passes the old source; the slot and its cached values are cleared, and the
                    // handler is unhooked only when the old device is mapped nowhere else.
                    RemoveSourceInternal(GetSource(type), type);
                }

                AddSourceInternal(source, type);
            }

            SafeInvoke(deviceSetChanged, this);
        }

        /// <summary>
        /// Only HeartRate maps to a slot here; every other attribute maps to None, so its samples
        /// are kept only if some source is mapped under None.
        /// </summary>
        protected virtual DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.HeartRate:
                    return DeviceSourceType.HeartRate;
                default:
                    return DeviceSourceType.None;
            }
        }

        /// <summary>
        /// Null is always allowed because it means clearing. Otherwise every bit of sourceType must
        /// be among the supported flags.
        /// </summary>
        protected static bool CanSetAsSource(ISourceDevice source, DeviceSourceType sourceType)
        {
            return source == null || source.SupportedSourceTypes.HasFlag(sourceType);
        }

        /// <summary>
        /// Goes straight to SetSourceInternal, so there is no support exception, no wrapper release
        /// and no further cascade through SetNullSources.
        /// </summary>
        protected void TrySetSourceIfNotSetYet(AbstractDevice device, AbstractDevice currentSource,
            DeviceSourceType type)
        {
            if (currentSource == null && device != null && CanSetAsSource(device, type))
            {
                SetSourceInternal(device, type);
            }
        }

        protected static void SafeInvoke(WeakEvent<EventHandler<BaseDeviceSet>> callback, BaseDeviceSet source)
        {
            // The handler type takes a BaseDeviceSet argument, so the set is passed as both sender
            // and argument.
            ExceptionUtils.SafeInvoke(callback, new object[] { source, source }, Log);
        }

        private bool CanSetMultipleSources(AbstractDevice source)
        {
            return SetMultipleSources && source != null;
        }

        private void RemoveSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                return;
            }

            // Attributes are collected before the slot is removed because an override of
            // MapToSampleSourceType may read the mapping; BikeDeviceSet's Power case checks
            // whether CyclingPower is filled.
            var attributes = values.Keys.Where(attribute => MapToSampleSourceType(attribute) == type).ToList();

            if (!sampleSourceMapping.Remove(type))
            {
                return;
            }

            foreach (var attribute in attributes)
            {
                values.Remove(attribute);
            }

            // The sample handler stays attached while the device still fills another slot.
            if (sampleSourceMapping.ContainsValue(source))
            {
                return;
            }

            if (source is ISampleSource sampleSource)
            {
                sampleSource.SampleChanged -= DeviceSampleChanged;
            }
        }

        private void AddSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                return;
            }

            // Checked before the assignment so the handler is attached only when the device enters
            // its first slot; attaching it twice would deliver each sample twice.
            var hadSource = sampleSourceMapping.ContainsValue(source);

            sampleSourceMapping[type] = source;

            if (hadSource)
            {
                return;
            }

            if (source is ISampleSource sampleSource)
            {
                sampleSource.SampleChanged += DeviceSampleChanged;
            }
        }

        /// <summary>
        /// The sender is cast to ISampleSource. A sample is dropped if the sender is not the device
        /// mapped to its attribute's slot or the validator rejects it, and an accepted one replaces
        /// the previous cached value.
        /// </summary>
        private void DeviceSampleChanged(object sender, TrainingSample sample)
        {
            if (!IsValidSourceForSample((ISampleSource)sender, sample.Type) ||
                !TrainingSampleValidator.IsValid(sample, Clock.Now))
            {
                return;
            }

            values[sample.Type] = sample;
            SafeInvoke(sampleChanged, this, sample);
        }

        /// <summary>
        /// Compares with Equals against the mapped device and returns false when the slot is empty;
        /// for example, a Power sample from a heart-rate strap is dropped while a power meter holds
        /// the Power slot.
        /// </summary>
        private bool IsValidSourceForSample(ISampleSource source, SydenorAttribute type)
        {
            var sourceType = MapToSampleSourceType(type);
            var existingSource = sampleSourceMapping.GetValueOrDefault(sourceType);

            return existingSource?.Equals(source) ?? false;
        }

        private static void SafeInvoke(WeakEvent<EventHandler<TrainingSample>> callback, BaseDeviceSet source,
            TrainingSample sample)
        {
            ExceptionUtils.SafeInvoke(callback, new object[] { source, sample }, Log);
        }

        private static void TrySetSimulatorPowerSeed(ISampleSource device, int powerSeed, bool constant)
        {
            if (device is SimulatorDevice simulator)
            {
                simulator.PowerSeed = powerSeed;
                simulator.ConstantPower = constant;
            }
        }
    }
}
