/*
 * Drives the device-scanning screen. Awake fetches the device set, training and analytics managers
 * from the IoC container, and Start finds the screen and subscribes to the list and panel
 * controllers that the screen assigned during Initialize. Each frame it starts a scan when the
 * list is ready and the adapter is idle, and shows the continue button only while the panel
 * reports a connected device. Closing the screen or moving to the calibration, trainer selection
 * or debug screen stops an active scan, and destruction also releases removed devices unless the
 * adapter has already been disposed.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Analytics;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Training;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Device.ClassicTrainers;
using Sydenor.UI.Device.PlatformSpecific;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class ScanDevicesScreenController : AppScreenController
    {
        /// <summary>
        /// Kept for TryDisconnectDevice, which blocks disconnecting only for the
        /// CyclingControllable source.
        /// </summary>
        private DeviceSourceType type;
        private DeviceSetManager deviceSetManager;
        private ScanDevicesScreenBase scanScreen;
        private TrainingManager trainingManager;
        private ISensorAnalyticsManager sensorAnalyticsManager;
        public ScanListViewController ScanListViewController { get; set; }
        public SelectedDeviceViewController SelectedDeviceViewController { get; set; }


        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("scan_devices");
            
            deviceSetManager = IoC.Get<DeviceSetManager>();
            trainingManager = IoC.Get<TrainingManager>();
            sensorAnalyticsManager = IoC.Get<ISensorAnalyticsManager>();
            this.AddComponent<DeviceAdapterStatusController>() ;
        }

        protected override void Start()
        {
            base.Start();
            scanScreen = GetScreen<ScanDevicesScreenBase>();

            ScanListViewController.OnConnectingDeviceChanged += ScanListViewControllerOnConnectingDeviceChanged;
            SelectedDeviceViewController.OnDisplayAllSensorsClick += SelectedDeviceViewControllerOnDisplayAllSensorsClick;
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            // A scan start is reported to analytics only when the screen appears with pushed set
            // to true.
            if (pushed)
            {
                sensorAnalyticsManager.ScanStarted();
            }
        }

        private void Update()
        {
            // Polled every frame: a scan is started whenever the list reports it is ready for
            // device data and the adapter is not already scanning.
            if (ScanListViewController.ReadyToReceiveDeviceInfoData && !deviceSetManager.DeviceAdapter.IsScanning)
            {
                deviceSetManager.DeviceAdapter.StartScan();
            }
            
            scanScreen.ShowContinueButton(SelectedDeviceViewController.DeviceConnected());
        }
     
        protected override void OnDestroy()
        {
            // screen is destroyed when DeviceAdapter is destroyed
            if (deviceSetManager.DeviceAdapter.State != DeviceAdapterState.Disposed)
            {
                // Removed devices are released before the scan stops; both steps are skipped once
                // the adapter is Disposed.
                deviceSetManager.ReleaseRemovedDevices();
                deviceSetManager.DeviceAdapter.StopScan();
            }
           
            // Unsubscribes the two handlers attached in Start.
            ScanListViewController.OnConnectingDeviceChanged -= ScanListViewControllerOnConnectingDeviceChanged;
            SelectedDeviceViewController.OnDisplayAllSensorsClick -= SelectedDeviceViewControllerOnDisplayAllSensorsClick;
            base.OnDestroy();
        }

        public override void OnClose()
        {
            base.OnClose();
            TryStopDeviceScan();
        }

        // When pressing Escape all cancel connection actions should be available and in sync
        public void CancelConnectingToDevice()
        {
            scanScreen.ShowConnectingProgress(false);
            ScanListViewController.CancelConnectingToDevice();
        }

        /// <summary>
        /// Forwards the type to the list and panel controllers, so both must already be assigned
        /// when this is called.
        /// </summary>
        public void SetSourceType(DeviceSourceType value)
        {
            type = value;
            ScanListViewController.SetSourceType(type);
            SelectedDeviceViewController.SetSourceType(type);
        }

        public void NavigateToCalibrationScreen(BaseDevice device)
        {
            var calibrationScreen = UIRect.Create<CalibrationScreen>();
            calibrationScreen.Controller.SetDevice(device);
            Screens.Push(calibrationScreen);
            TryStopDeviceScan();
        }

        public void NavigateToTrainerSelectionScreen(Action finalSuccessAction)
        {
            ScreensHelper.ShowClassicTrainerSelectionScreen(deviceSetManager, finalSuccessAction);
            TryStopDeviceScan();
        }
          
        public void NavigateToDebugScreen(BaseDevice device)
        {
            var debugScreen = UIRect.Create<DebugScreen>();
            Screens.Push(debugScreen);
            TryStopDeviceScan();
        }

        public void TryDisconnectDevice()
        {
            // If any race training limited to smart trainers exists and this screen handles
            // controllable devices, a warning toast is shown and the device stays connected;
            // otherwise the device is removed and the screen closes.
            var raceTraining = trainingManager.GetTraining<RaceTraining>(t => t.OnlineRace.IsOnlySmartTrainers);
            if (raceTraining != null && type == DeviceSourceType.CyclingControllable)
            {
                var toast = new Toast(I18n.Training.Get("onlineRaceTrainerCanNotBeDisconnectedWarn"), ToastStyle.Warning);
                toast.Show();
                return;
            }
            SelectedDeviceViewController.RemoveDevice();
            scanScreen.Close();
        }

        private void TryStopDeviceScan()
        {
            if (deviceSetManager.DeviceAdapter.IsScanning)
            {
                deviceSetManager?.DeviceAdapter?.StopScan();
            }
        }

        private void SelectedDeviceViewControllerOnDisplayAllSensorsClick()
        {
            ScanListViewController.ShowAllDevices();
            scanScreen.UpdateNavigation();
        }

        /// <summary>
        /// A non-null pending device shows the connecting overlay and null hides it; the panel is
        /// given the same device, so both views stay in step.
        /// </summary>
        private void ScanListViewControllerOnConnectingDeviceChanged(BaseDevice pendingDevice, DeviceConnectionChangeReason reason)
        {
            scanScreen.ShowConnectingProgress(pendingDevice != null);
            SelectedDeviceViewController.SetPendingConnectionDevice(pendingDevice);
        }
    }
}
