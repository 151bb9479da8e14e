/*
 * Drives one selected-device panel. Each frame it works out which device to show for its source
 * type and pushes the name, status, signal, device info, trainer data and up to four live values
 * into a SelectedDeviceViewBase. A pending connection device, when set, takes precedence over the
 * device that DeviceSetManager holds for the type. SetSourceType must be called before Start,
 * because Start fetches the view and gives it the type. Navigation goes through the Action
 * properties that the owner assigns. Connection status messages received through Caliburn.Micro's
 * IHandle trigger a crank-length request and debug logging.
 */
using System;
using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Tire;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Device
{
    public class SelectedDeviceViewController : ViewController, Caliburn.Micro.IHandle<DeviceConnectionStatusChangedMessage>
    {
        public Action<BaseDevice> ShowCalibrationScreenAction { private get; set; }
        public Action<Action> ShowTrainerSelectionScreenAction { private get; set; }
        public Action<BaseDevice> ShowDebugScreenAction { private get; set; }
        public Action DeviceChangedAction { private get; set; }
        public event Action OnDisplayAllSensorsClick;

        private DeviceSetManager deviceSetManager;
        private SelectedDeviceViewBase view;
        private DeviceSourceType type;
        /// <summary>
        /// Both conditions must be true, the logger's debug level and the AppConfig flag; LogDevice
        /// and the trainer-change callback check this before logging.
        /// </summary>
        private bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;
        private UnitSystem userUnitSystem;
        private DeviceInfoFormatter infoFormatter;


        /// <summary>
        /// The device currently shown; when it is null, Update shows the empty state and skips
        /// every other refresh.
        /// </summary>
        private AbstractDevice device;
        /// <summary>
        /// When non-null it replaces the device-set lookup entirely; see InitDeviceIfChanged.
        /// </summary>
        private AbstractDevice pendingConnectionDevice;
        /// <summary>
        /// Time of the last live-value refresh, which Update uses to limit refreshes to about twice
        /// a second.
        /// </summary>
        private TimeSpan updateValuesTimestamp;
        /// <summary>
        /// The last trainer and tire size sent to the view; UpdateTrainer compares against them so
        /// SetTrainerData runs only when something changes.
        /// </summary>
        private ClassicTrainerParameters classicTrainer;
        private TireSize tireSize;
        private bool allowDebugButton = true;

        protected override void Awake()
        {
            base.Awake();
            deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
            // The unit system is read once here and used for all later value formatting.
            userUnitSystem = Caliburn.Micro.IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
        }

        protected override void Start()
        {
            base.Start();
            // The view is on the same GameObject; once it is assigned, SetSourceType throws.
            view = GetComponent<SelectedDeviceViewBase>();
            view.SetSourceType(type);
            InitDeviceIfChanged();
        }

        protected void Update()
        {
            // Resolving on every frame means a device swapped in the device set, or through
            // SetPendingConnectionDevice, appears on the next frame.
            InitDeviceIfChanged();

            if (device == null)
            {
                view.ShowEmpty(true);
                return;
            }

            UpdateBaseDeviceCommonInfo(device);
            if (device is SpeedToPowerDevice speedDevice)
            {
                UpdateTrainer(speedDevice);
            }

            // Calibration is offered only for power and controllable sources while connected;
            // crank length is offered only for connected power sources that accept SetCrankLength.
            view.ShowCalibration = (type == DeviceSourceType.CyclingPower || type == DeviceSourceType.CyclingControllable) && device.IsConnected;
            view.ShowCrank = type == DeviceSourceType.CyclingPower && device.IsConnected && device.SupportsCommands(CommandType.SetCrankLength);
            view.ShowDebugSupportsGearing = false;
            view.ShowDebugButton(type == DeviceSourceType.CyclingControllable && ShowDebugButton(device));

            view.ShowEmpty(false);

            UpdateInfo();

            // Name, status, signal and device info update every frame, but samples refresh only
            // after more than 0.5 s has passed.
            if (Clock.SecondsSince(updateValuesTimestamp) > 0.5)
            {
                UpdateValues(device);
                updateValuesTimestamp = Clock.Now;
            }
        }


        /// <summary>
        /// If the pending connection device is set, it will be used instead of the retrieved device from IDeviceSet.
        /// Null can be passed to remove previously set pending connection device.
        /// </summary>
        /// <param name="pendingDevice"></param>
        public void SetPendingConnectionDevice(BaseDevice pendingDevice)
        {
            pendingConnectionDevice = pendingDevice;
        }

        /// <inheritdoc />
        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            // Get crank length after device connection status changed
            if (device != null && device.SourceDevices.Any(baseDevice => baseDevice.Address == message.Device?.Address))
            {
                // Runs only when the changed device is one of the current device's source devices,
                // matched by Address.
                GetCrankLength();
                LogDevice();
            }
        }

        public void SetSourceType(DeviceSourceType value)
        {
            // Start passes the type to the view once, so changing it afterwards is rejected.
            if (view != null) throw new InvalidOperationException("DeviceSourceType must be set before view is initialized");
            type = value;
        }

        public void DisplayAllSensors()
        {
            OnDisplayAllSensorsClick?.Invoke();
        }

        public void RemoveDevice()
        {
            // Afterwards InitDeviceIfChanged shows whatever GetDevice returns for this type,
            // unless a pending device is set.
            deviceSetManager.SetSource(type, null);
        }

        public void SetCrankLength(string text)
        {
            // The request is dropped without logging when the device is offline or does not accept
            // the command.
            if (!device.IsConnected || !device.SupportsCommands(CommandType.SetCrankLength))
            {
                return;
            }

            try
            {
                view.SetSetCrankRunning(true);
                // double.Parse uses the current culture, so "172.5" can fail where a comma is the
                // decimal separator; the exception is caught and logged below.
                var length = double.Parse(text);

                // The busy indicator is cleared in the response callback, or immediately when
                // SendCommand returns false because nothing was sent.
                if (!device.SendCommand(CommandFactory.SetCrankLength(length, response =>
                {
                    view.SetSetCrankRunning(false);
                    if (!response.IsSuccess)
                    {
                        log.Warn("Set crank length failed");
                    }
                })))
                {
                    view.SetSetCrankRunning(false);
                    log.Warn("Sending crank length failed");
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "Unable to parse {Text} to crank length", text);
            }
        }

        public void GetCrankLength()
        {
            if (device.IsConnected && device.SupportsCommands(CommandType.RequestCrankLength))
            {
                view.SetRequestCrankRunning(true);
            }
        }

        public void NavigateToCalibrationScreen()
        {
            log.Warn("Trying to navigate to calibration screen with {Device} that does not support calibration", device.Name);
        }

        public void NavigateToTrainerSelectionScreen()
        {
            // The owner shows the selection screen and calls this callback once the trainer has
            // changed; the device is then re-initialised with the bike set's ClassicTrainer, which
            // is null when there is no bike set.
            ShowTrainerSelectionScreenAction?.Invoke(() =>
            {
                if (Debug) log.Debug("Trainer changed");
                if (device is SpeedToPowerDevice speedDevice)
                {
                    speedDevice.InitTrainer(deviceSetManager.BikeDeviceSet?.ClassicTrainer);
                }
                else
                {
                    log.Warn("Trying to update trainer to no {Name}", nameof(SpeedToPowerDevice));
                }
            });
        }

        public void NavigateToDebugScreen()
        {
            BaseDevice baseDevice;
            // A ResistanceController wraps another device, and the debug screen receives the
            // wrapped BaseDevice; only devices that declare CyclingControllable support are passed
            // on.
            if (device is ResistanceController controller)
            {
                baseDevice = controller.Device;
            }
            else if (device is BaseDevice bDevice)
            {
                baseDevice = bDevice;
            }
            else
            {
                baseDevice = null;
            }

            if (baseDevice != null && baseDevice.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
            {
                ShowDebugScreenAction?.Invoke(baseDevice);
            }
            else
            {
                log.Warn("Trying to navigate to debug screen with {Device} that does not support resistance control", device?.Name);
            }
        }

        public bool DeviceConnected()
        {
            // A null device gives null, which is not equal to Connected, so the result is false
            // when nothing is selected.
            return device?.ConnectionStatus == DeviceConnectionStatus.Connected;
        }

        private void InitDeviceIfChanged()
        {
            // Reference comparisons: the code below runs once per change of the pending device or,
            // when none is pending, of the device set's device.
            if (pendingConnectionDevice != null)
            {
                // pending device already set
                if (pendingConnectionDevice == device) return;
            }
            else
            {
                // device is set in device set
                if (device == deviceSetManager.GetDevice(type)) return;
            }

            device = pendingConnectionDevice ?? deviceSetManager.GetDevice(type);

            try
            {
                // The formatter reads the first source device; when device is null, SourceDevices
                // throws, the empty catch swallows the exception, and the crank request and
                // logging are skipped.
                infoFormatter = new DeviceInfoFormatter(device.SourceDevices.FirstOrDefault());
                GetCrankLength();
                LogDevice();
            }
            catch
            {
            }

            if (device is ISampleSource sampleSource)
            {
                var attributes = sampleSource.SupportedAttributes.ToArray();
                // UpdateValues fills only four slots, so a device with more display candidates is
                // reported with a warning.
                if (attributes.Length > 4)
                {
                    log.Once("More then 4 attributes for device", string.Join(", ", device.SourceDevices.Select(baseDevice => baseDevice.Address)))
                        ?.Warn("More then 4 attributes for device {Device} {DeviceType}: {Attributes}", device?.Name, DeviceSourceTypeExtension.ToSingleValueList(type), string.Join(", ", attributes));
                }
            }

            // Also raised when the device changes to null.
            DeviceChangedAction?.Invoke();
        }

        private void UpdateTrainer(SpeedToPowerDevice speedToPowerDevice)
        {
            // The tire size names are compared ignoring case, and the null-conditionals let a
            // missing bike set or tire size count as a null name.
            if (classicTrainer?.TrainerId != speedToPowerDevice.ClassicTrainer.TrainerId ||
                !string.Equals(tireSize?.Name, deviceSetManager.BikeDeviceSet?.TireSize?.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                classicTrainer = speedToPowerDevice.ClassicTrainer;
                tireSize = deviceSetManager.BikeDeviceSet?.TireSize;
                view.SetTrainerData(classicTrainer, tireSize);
            }
        }

        private void UpdateBaseDeviceCommonInfo(AbstractDevice baseDevice)
        {
            view.SetName(baseDevice.Name);
            view.SetConnectionStatus(baseDevice.ConnectionStatus);
            view.SetSignalStrength(baseDevice.SignalStrength);
        }

        private void UpdateInfo()
        {
            // The formatter is null until a device has been resolved without an exception, and
            // nothing is written before that.
            if (infoFormatter == null) return;

            view.SetBattery(infoFormatter.GetBatteryStatus());
            view.SetManufacturer(infoFormatter.GetManufacturer());
            view.SetFwRevision(infoFormatter.GetFwRevision());
            view.SetSwRevision(infoFormatter.GetSwRevision());
            view.SetHwRevision(infoFormatter.GetHwRevision());
            view.SetSerial(infoFormatter.GetSerial());
            view.SetModel(infoFormatter.GetModel());
            view.SetLocation(infoFormatter.GetLocation());
        }

        private void UpdateValues(ISampleSource sampleSource)
        {
            if (sampleSource == null)
            {
                return;
            }

            // Keeps only attributes that have a current value and map to a displayable UI
            // attribute; for example, a device reporting Power and Cadence yields two entries.
            var attributes = FilterAndSortAttributes(sampleSource).Where(attribute => attribute.ToUiAttribute() != UiSydenorAttribute.None).ToArray();
            for (int i = 0; i < 4; i++)
            {
                // Past the end of the array, ElementAtOrDefault yields the enum's default value,
                // and that attribute's current value then decides what slot i shows.
                var attribute = attributes.ElementAtOrDefault(i);
                var sample = sampleSource.CurrentValue(attribute);

                // A null sample clears the slot, an invalid sample shows "N/A" with the unit, and
                // a valid sample shows its formatted value and unit parts.
                if (sample == null)
                {
                    view.SetValueUnits(i, null, null);
                }
                else if (!TrainingSampleValidator.IsValid(sample))
                {
                    view.SetValueUnits(i, "N/A", attribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
                }
                else
                {
                    view.SetValueUnits(i, attribute.ToUiAttribute().FormatAttributeParts(sample.Value, userUnitSystem));
                }
            }
        }

        private void LogDevice()
        {
            if (Debug)
            {
                var sampleSource = device as ISampleSource;
                log.Debug("Device source type: {Type} (supports show calibration: {CalibrationSupport}, connection status: {ConnectionStatus}, supported attributes: [{SupportedAttributes}])", type, type == DeviceSourceType.CyclingPower || type == DeviceSourceType.CyclingControllable, device?.ConnectionStatus, sampleSource?.SupportedAttributes);
            }
        }

        private System.Collections.Generic.IEnumerable<SydenorAttribute> FilterAndSortAttributes(ISampleSource sampleSource)
        {
            // The source type's required attribute gets sort key 1 and every other attribute its
            // Order(); OrderBy is stable, so equal keys keep the SupportedAttributes order.
            return sampleSource
                .SupportedAttributes
                .Where(attribute => sampleSource.CurrentValue(attribute) != null)
                .OrderBy(attribute => type.RequiredAttribute() == attribute ? 1 : attribute.Order());
        }

        private bool ShowDebugButton(AbstractDevice device)
        {
            if(allowDebugButton == false)
            {
                return false;
            }
            
            // The button needs a connected device with the CyclingControllable flag; the parameter
            // shadows the device field.
            if (device == null || !device.IsConnected || device.ConnectionStatus != DeviceConnectionStatus.Connected || !device.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
            {
                return false;
            }

            if(device is ResistanceController controller)
            {
                // Unwrapping first means the adapter checks below test the wrapped device.
                device = controller.Device;
            }

            // Each adapter kind has its own AppConfig debug switch, and the button appears when
            // the switch for the device's adapter is on.
            var isAntDeviceDebug = device is Backend.Device.Ant.AntDevice && AppConfig.DebugAntAdapter;
            var isBleDeviceDebug = device is Backend.Device.Ble.BleDevice && AppConfig.DebugBleAdapter;
            var isSimulatorDeviceDebug = device is Backend.Device.Simulator.SimulatorDevice && AppConfig.DebugDeviceAdapter;
            
            
            return  isAntDeviceDebug || isBleDeviceDebug || isSimulatorDeviceDebug;
        }
    }
}
