/*
 * Keeps one bike device set for the app and ties it to a storage object that is read at
 * construction and written after changes. Load reads the stored data, builds the set through the
 * sample source factory and falls back to an empty bike set when that fails. It then subscribes to
 * the set's DeviceSetChanged event, so every change goes through Save. Save copies the set back
 * into the data record, stores it and announces the new data to the messenger. The simulator
 * settings live in the same record, and ApplySimulator turns them into set sources and adapter
 * state. SetStorage swaps the storage object and builds the set again from it.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The user's bike set: made again from storage at start, stored on every change, and the
    /// place the app assigns devices, reads live values and drives the trainer through a ride.
    /// </summary>
    public class DeviceSetManager : IHandle<DeviceConnectionStatusChangedMessage>, IDisposable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IDeviceEnvironment environment;
        private readonly IUserProfileManager userProfileManager;
        private readonly ISampleSourceFactory sampleSourceFactory;
        private readonly IEventAggregator messenger;
        /// <summary>
        /// Not readonly because SetStorage replaces it; Load and Save always use the current one.
        /// </summary>
        private IDeviceSetsDao dao;
        /// <summary>
        /// Stored record for the set and the simulator options. The simulator properties read and
        /// write it directly, and Save refreshes its BikeDeviceSet before storing it.
        /// </summary>
        private DeviceSetData data;

        public DeviceSetManager(IDeviceSetsDao dao, IDeviceEnvironment environment, MainDeviceAdapter deviceAdapter,
            IUserProfileManager userProfileManager, ISampleSourceFactory sampleSourceFactory, IEventAggregator messenger = null)
        {
            this.messenger = messenger;
            this.dao = dao ?? throw new ArgumentNullException(nameof(dao));
            this.environment = environment;
            DeviceAdapter = deviceAdapter ?? throw new ArgumentNullException(nameof(deviceAdapter));
            this.userProfileManager = userProfileManager;
            this.sampleSourceFactory = sampleSourceFactory ?? throw new ArgumentNullException(nameof(sampleSourceFactory));
            // After this call BikeDeviceSet is assigned and hooked to Save, which the members
            // below rely on without null checks.
            Load();
        }

        public MainDeviceAdapter DeviceAdapter { get; }

        public BikeDeviceSet BikeDeviceSet { get; private set; }

        public BaseDeviceSet DeviceSet => BikeDeviceSet;

        public bool Disposed { get; private set; }

        /// <summary>
        /// True once a device of the set has been connected, or a stored set was found.
        /// </summary>
        public bool HadDeviceConnected { get; private set; }

        /// <summary>
        /// First simulator adapter the main adapter holds, or null when there is none.
        /// ApplySimulator then does nothing.
        /// </summary>
        public SimulatorDeviceAdapter SimulatorDeviceAdapter =>
            DeviceAdapter.GetAdapters(a => a is SimulatorDeviceAdapter).FirstOrDefault() as SimulatorDeviceAdapter;

        /// <summary>
        /// On: the simulator becomes the set's power, cadence and heart rate. Off: it leaves the set.
        /// </summary>
        public bool UseSimulators
        {
            get => data.SimulatorAdapterOn;
            set
            {
                // Without this check, setting the same value again would create the simulator
                // device again and save the record again.
                if (data.SimulatorAdapterOn == value)
                {
                    return;
                }

                data.SimulatorAdapterOn = value;
                ApplySimulator();
                Save();
            }
        }

        public int SimulatorPower
        {
            get => data.SimulatorPower;
            set
            {
                data.SimulatorPower = value;
                // Unlike UseSimulators, there is no equality check here, so every assignment
                // pushes the settings to the set and stores the record.
                BikeDeviceSet.UpdateSimulatorSettings(data);
                Save();
            }
        }

        public bool SimulatorConstantPower
        {
            get => data.SimulatorConstantPower;
            set
            {
                data.SimulatorConstantPower = value;
                BikeDeviceSet.UpdateSimulatorSettings(data);
                Save();
            }
        }

        public AbstractDevice GetDevice(DeviceSourceType type) => BikeDeviceSet.GetSource(type);

        public void SetSource(DeviceSourceType type, AbstractDevice device)
        {
            // Nothing is saved here directly. The record is stored only through DeviceSetChanged,
            // if the set raises it.
            BikeDeviceSet.SetSource(type, device);
        }

        /// <summary>
        /// Releases the devices the adapters made that the set does not hold.
        /// </summary>
        public void ReleaseRemovedDevices()
        {
            // Hash set of the devices the set still uses, so each adapter device is checked
            // against it without a linear search.
            var kept = BikeDeviceSet.SourceDevices.ToHashSet();
            // The device list is materialized first, so releasing devices does not happen while
            // GetDevices' sequence is still being enumerated.
            foreach (var device in DeviceAdapter.GetDevices().Where(d => !kept.Contains(d)).ToList())
            {
                DeviceAdapter.ReleaseDevice(device);
            }
        }

        /// <summary>
        /// Switches between the user's and the shared stored set, and makes the set from it.
        /// </summary>
        public void SetStorage(IDeviceSetsDao deviceSetsDao)
        {
            // A null storage, or the one already in use, leaves the set and its devices untouched.
            if (deviceSetsDao == null || deviceSetsDao == dao)
            {
                return;
            }

            dao = deviceSetsDao;
            // The old set is unhooked before Load replaces it. Otherwise its later changes would
            // still call Save and write into the new storage.
            UnloadSet();
            Load();
            // Runs after the new set is built, so devices that only the old set used are released
            // and those the new set uses are kept.
            ReleaseRemovedDevices();
        }

        /// <summary>
        /// The latest valid sample of the attribute, else NaN; support tells whether a source of the
        /// set supplies the attribute.
        /// </summary>
        public double GetSampleValueWithValidation(SydenorAttribute attribute, out bool support)
        {
            // && binds tighter than ||, so a Power request is supported whenever a power source
            // exists, even if that device does not list Power among its attributes. Any other
            // attribute needs a source device that lists it.
            support = BikeDeviceSet.PowerSource != null && attribute == SydenorAttribute.Power ||
                      BikeDeviceSet.SourceDevices.Any(d => d.SupportedAttributes.Contains(attribute));
            var sample = BikeDeviceSet.CurrentValue(attribute);
            // A missing sample and a sample that fails validation at the current clock time both
            // give NaN, so the caller tells them apart only by support.
            return sample != null && TrainingSampleValidator.IsValid(sample, Clock.Now) ? sample.Value : double.NaN;
        }

        /// <summary>
        /// With no resistance controller in the set, these calls do nothing.
        /// </summary>
        public void StartTraining() => BikeDeviceSet.ResistanceController?.StartTraining();

        public void PauseTraining() => BikeDeviceSet.ResistanceController?.PauseTraining();

        public void ResumeTraining() => BikeDeviceSet.ResistanceController?.ResumeTraining();

        /// <summary>
        /// With a stop power, the trainer is first set to it so the flywheel runs down against it.
        /// </summary>
        public void StopTraining(int? stopPower = null)
        {
            var controller = BikeDeviceSet.ResistanceController;
            if (controller == null)
            {
                return;
            }

            // The target power is set before StopTraining, so the trainer gets the run-down load
            // first.
            if (stopPower != null)
            {
                controller.SetTargetPower(stopPower.Value);
            }

            controller.StopTraining();
        }

        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            // Connections of devices outside the current set are ignored. HadDeviceConnected is
            // never set back to false here or elsewhere in this class.
            if (message.Device.IsConnected && BikeDeviceSet.SourceDevices.Contains(message.Device))
            {
                HadDeviceConnected = true;
            }
        }

        private void Load()
        {
            // When nothing is stored, a new record with default values is used.
            data = dao.Load() ?? new DeviceSetData();
            ISampleSource source = null;
            try
            {
                source = sampleSourceFactory.CreateSource(data.BikeDeviceSet, DeviceAdapter);
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so a broken stored set leaves source null
                // and the empty set is used below.
                Log.Error(e, "Unable to create the stored device set: {Message}", e.Message);
            }

            // A source that is not a BikeDeviceSet is also replaced by an empty bike set.
            BikeDeviceSet = source as BikeDeviceSet ?? sampleSourceFactory.CreateEmptyBikeSet();
            BikeDeviceSet.SetMultipleSources = true;
            // |= keeps an earlier true across SetStorage, even when the new set has no devices.
            HadDeviceConnected |= BikeDeviceSet.SourceDevices.Any();
            ApplySimulator();
            // The handler is added after ApplySimulator, so source changes made while loading do
            // not trigger Save.
            BikeDeviceSet.DeviceSetChanged += OnDeviceSetChanged;
        }

        private void UnloadSet()
        {
            // Used by both Dispose and SetStorage. Only the event link is removed; the devices are
            // not released.
            BikeDeviceSet.DeviceSetChanged -= OnDeviceSetChanged;
        }

        private void ApplySimulator()
        {
            var adapter = SimulatorDeviceAdapter;
            if (adapter == null)
            {
                return;
            }

            if (data.SimulatorAdapterOn)
            {
                adapter.Enable();
                // One simulator device fills all three slots below, replacing whatever devices
                // held them.
                var simulator = adapter.CreateDevice(SimulatorDeviceAdapter.SimulatorDeviceInfo);
                foreach (var type in new[] { DeviceSourceType.CyclingPower, DeviceSourceType.CyclingCadence, DeviceSourceType.HeartRate })
                {
                    BikeDeviceSet.SetSource(type, simulator);
                }

                // Sends the stored simulator power and constant power options to the set along
                // with the new sources.
                BikeDeviceSet.UpdateSimulatorSettings(data);
                return;
            }

            foreach (var type in new[] { DeviceSourceType.CyclingPower, DeviceSourceType.CyclingCadence, DeviceSourceType.HeartRate })
            {
                // Only slots held by a simulator are cleared; real devices in these slots stay.
                if (BikeDeviceSet.GetSource(type) is SimulatorDevice)
                {
                    BikeDeviceSet.SetSource(type, null);
                }
            }

            // The adapter is disabled only after the set has let go of its device.
            adapter.Disable();
        }

        private void OnDeviceSetChanged(object sender, BaseDeviceSet deviceSet)
        {
            Save();
        }

        private void Save()
        {
            // The record is refreshed from the set before storing, so the stored data always
            // matches the current set.
            data.BikeDeviceSet = BikeDeviceSet.ToData();
            try
            {
                dao.Save(data);
            }
            catch (Exception e)
            {
                // A failed store is logged, and the message below is still published with the
                // in-memory data.
                Log.Error(e, "Unable to save the device set: {Message}", e.Message);
            }

            // When no messenger was given, nothing is published.
            messenger?.PublishOnCurrentThread(new DeviceSetDataChangedMessage(data));
        }

        public void Dispose()
        {
            // A second Dispose call does nothing.
            if (Disposed)
            {
                return;
            }

            Disposed = true;
            UnloadSet();
        }
    }
}
