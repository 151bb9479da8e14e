/*
 * Controller for the paired devices screen. Device source views are registered by type through
 * AddView. Every half second, Update reads each type's device from DeviceSetManager and pushes its
 * name, connection, signal and current sample value into the view. ChangeButtonAction turns a
 * view's change button into a scan screen, or into the classic trainer flow for speed-to-power.
 * That flow shows a warning toast while a power device is paired and dismisses it once the power
 * device is gone. Trainer and tire data are refreshed each time the screen appears.
 */
using System.Collections.Generic;
using System;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device.ClassicTrainers;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Command;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class PairedDevicesScreenController : AppScreenController
    {
        private DeviceSetManager deviceSetManager;
        private TrainingManager trainingManager;
        private IFeatureFlagManager featureFlagManager;
        private global::PeldaRia.Utils.Units.UnitSystem userUnitSystem;
        /// <summary>
        /// The time of the last refresh in Update. It is compared with Clock to throttle refreshes
        /// to one every 0.5 s.
        /// </summary>
        private TimeSpan updateTimestamp = TimeSpan.Zero;
        /// <summary>
        /// One view per source type. Types with no registered view are skipped during refresh.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, DeviceSourceViewBase> deviceSourceViews = new Dictionary<DeviceSourceType, DeviceSourceViewBase>();
        /// <summary>
        /// The warning toast currently shown, if any. It is non-null only between ShowFlashMessage
        /// and DismissFlashMessage or OnDestroy.
        /// </summary>
        private Toast notification;

        private CyclingPairedDevicesScreenBase screen;

        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("paired_devices");

            deviceSetManager = IoC.Get<DeviceSetManager>();
            trainingManager = IoC.Get<TrainingManager>();
            featureFlagManager = IoC.Get<IFeatureFlagManager>();

            var user = IoC.Get<IUserProfileManager>().GetUser();
            // The unit system is read once here. A change made while the screen is open is not
            // reflected in formatted values.
            userUnitSystem = user.UnitSystem;

            AddComponent<DeviceAdapterStatusController>();
            AddComponent<BlePermissionController>();

            screen = GetComponent<CyclingPairedDevicesScreenBase>();
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            
            // Trainer and tire data are refreshed only when the screen appears, not on the 0.5 s
            // refresh.
            UpdateTrainer();
        }

        protected void Update()
        {
            if (Clock.SecondsSince(updateTimestamp) > 0.5f)
            {
                Update(DeviceSourceType.HeartRate);
                Update(DeviceSourceType.CyclingPower);
                Update(DeviceSourceType.CyclingSpeedToPower);
                Update(DeviceSourceType.CyclingCadence);
                Update(DeviceSourceType.CyclingControllable);
                Update(DeviceSourceType.RemoteControl);

                // Virtual shifting compatibility is refreshed on the same 0.5 s cycle as the
                // device views.
                screen.VirtualShiftingCompatible = deviceSetManager.BikeDeviceSet.VirtualShiftingCompatible;

                updateTimestamp = Clock.Now;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (notification != null)
                notification.Hide();
        }

        public void AddView(DeviceSourceType type, DeviceSourceViewBase view)
        {
            // Dictionary.Add throws if the same type is registered twice.
            deviceSourceViews.Add(type, view);
        }

        /// <summary>
        /// Every listed type opens the scan screen except CyclingSpeedToPower, which goes through
        /// the classic trainer check.
        /// </summary>
        public void ChangeButtonAction(DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.HeartRate:
                {
                    ShowScanScreen(type);
                    break;
                }
                case DeviceSourceType.CyclingPower:
                {
                    ShowScanScreen(type);
                    break;
                }
                case DeviceSourceType.CyclingControllable:
                {
                    ShowScanScreen(type);
                    break;
                }
                case DeviceSourceType.CyclingCadence:
                {
                    ShowScanScreen(type);
                    break;
                }
                case DeviceSourceType.CyclingSpeedToPower:
                {
                    ShowClassicTrainerSelectionScreen();
                    break;
                }
                case DeviceSourceType.RemoteControl:
                {
                    ShowScanScreen(type);
                    break;
                }
                default:
                {
                    // Not used for other types
                    break;
                }
            }
        }

        public void StartFirstRide()
        {
            // With the custom tutorial flag on, the screen simply closes. Otherwise a
            // StartTutorialCommand is dispatched.
            if (featureFlagManager.GetBool(FeatureFlag.CustomTutorial))
            {
                screen.Close();
            }
            else
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new StartTutorialCommand());
            }
        }

        public bool IsTrainingInProgress()
        {
            // A training is in progress whenever TrainingManager holds at least one training.
            return trainingManager.Trainings.Count > 0;
        }

        /// <summary>
        /// Refreshes one source type. With no device the view is cleared. Otherwise the common info
        /// is set and, if the device supplies samples, the value is set as well.
        /// </summary>
        private void Update(DeviceSourceType type)
        {
            if (!deviceSourceViews.ContainsKey(type))
                return;

            var attribute = type.RequiredAttribute();
            var view = deviceSourceViews[type];
            var device = deviceSetManager.GetDevice(type);

            if (device == null)
            {
                // Once the power device is gone, the warning that blocked choosing a
                // speed-to-power device is dismissed.
                if (type == DeviceSourceType.CyclingPower)
                {
                    DismissFlashMessage();
                }

                view.Clear();
                return;
            }

            // Only the controllable type can show internal shifting. The null-conditional chain
            // yields false when there is no bike set or resistance controller.
            view.SetInternalVirtualShiftingPossibility(type == DeviceSourceType.CyclingControllable && deviceSetManager.BikeDeviceSet?.ResistanceController?.HasInternalShifting == true);

            UpdateBaseDeviceCommonInfo(view, device);

            // Only sample sources update the value. A null sample clears the value and units, an
            // invalid sample shows "N/A" with the unit, and a valid one is formatted in the user's
            // unit system. For devices that are not sample sources, the value text is left as it
            // is.
            if (device is ISampleSource sampleSource)
            {
                var sample = sampleSource.CurrentValue(attribute);
                if (sample == null)
                {
                    view.SetValueUnits(null, null);
                }
                else if (!sample.IsValid())
                {
                    view.SetValueUnits("N/A", attribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
                }
                else
                {
                    view.SetValueUnits(attribute.ToUiAttribute().FormatAttributeParts(sample.Value, userUnitSystem));
                }
            }
        }

        private void ShowScanScreen(DeviceSourceType type)
        {
            Screens.Push(ScanDevicesScreenBase.CreateScreen(type));
        }

        /// <summary>
        /// There are three cases. If a power device is paired, only the warning toast is shown. If
        /// no speed-to-power device exists yet, trainer selection runs first and its callback opens
        /// the scan. Otherwise the scan opens directly.
        /// </summary>
        private void ShowClassicTrainerSelectionScreen()
        {
            // There is a power sensor or there is a power source.
            if (deviceSetManager.GetDevice(DeviceSourceType.CyclingPower) != null)
            {
                ShowFlashMessage();
            }
            else if (deviceSetManager.GetDevice(DeviceSourceType.CyclingSpeedToPower) == null)
            {
                ScreensHelper.ShowClassicTrainerSelectionScreen(deviceSetManager, () =>
                {
                    ShowScanScreen(DeviceSourceType.CyclingSpeedToPower);
                });
            }
            else
            {
                ShowScanScreen(DeviceSourceType.CyclingSpeedToPower);
            }
        }

        private static void UpdateBaseDeviceCommonInfo(DeviceSourceViewBase view, AbstractDevice device)
        {
            view.SetName(device.Name);
            view.SetConnectionStatus(device.ConnectionStatus);
            view.SetSignalStrength(device.SignalStrength);
            // The connect button always shows the translated change text for a paired device.
            view.SetConnectButton(I18n.Settings.Get("devicesChangeButton"));
        }

        /// <summary>
        /// Skipped when no speed-to-power view is registered. The trainer is null when the device
        /// is missing or is not a SpeedToPowerDevice, and the tire size is null when there is no
        /// bike set.
        /// </summary>
        private void UpdateTrainer()
        {
            if (!deviceSourceViews.ContainsKey(DeviceSourceType.CyclingSpeedToPower))
                return;
            
            var speedToPowerDevice = deviceSetManager.GetDevice(DeviceSourceType.CyclingSpeedToPower) as SpeedToPowerDevice;
            ClassicTrainerParameters trainer = speedToPowerDevice?.ClassicTrainer;
            var speedToPowerView = deviceSourceViews[DeviceSourceType.CyclingSpeedToPower];
            speedToPowerView.SetTrainerData(trainer, deviceSetManager.BikeDeviceSet?.TireSize);
        }

        private void ShowFlashMessage()
        {
            // At most one warning toast is kept, so repeated taps do not stack toasts.
            if (notification != null)
                return;

            notification = new Toast(I18n.Settings.Get("deviceChangeSpeedDeviceFailPowerDeviceConnectedMessage"), ToastStyle.Warning);
            notification.Show(hideTimeout: System.TimeSpan.Zero);
        }

        /// <summary>
        /// Clears the field after hiding the toast, so a later ShowFlashMessage can create a new
        /// one.
        /// </summary>
        private void DismissFlashMessage()
        {
            if (notification == null)
                return;

            notification.Hide();
            notification = null;
        }
    }
}
