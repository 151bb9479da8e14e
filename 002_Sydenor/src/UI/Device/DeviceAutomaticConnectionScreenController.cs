/*
 * Runs the automatic connection flow for the screen it is attached to. Start creates an autoscan
 * and shows the connecting page. When the scan completes, the flow succeeds only if the device set
 * now has a cycling power source: it then shows the connected page, and otherwise it clears that
 * source and shows the error page. Skip, Close and OnDestroy all cancel the scan, and skip also
 * clears the power source before opening the paired-devices screen.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.UI;
using PeldaRia.Utils;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Training.Command;
using UnityEngine;
using Sydenor.Backend.FeatureFlags;

namespace Sydenor.UI.Device
{
	public class DeviceAutomaticConnectionScreenController : AppScreenController
	{
		DeviceSetManager deviceSetManager;
		DeviceAutomaticConnectionScreenBase screen;
		AutoscanController autoscanController;
        private IFeatureFlagManager featureFlagManager;

        protected override void Awake()
		{
			base.Awake();
			// The controller is added by DeviceAutomaticConnectionScreenBase in its own Awake, so
			// this lookup finds that screen on the same object.
			screen = GetComponent<DeviceAutomaticConnectionScreenBase>();

			deviceSetManager = IoC.Get<DeviceSetManager>();
			featureFlagManager = IoC.Get<IFeatureFlagManager>();

            AddComponent<BlePermissionController>();
		}

		protected override void Start()
		{
			base.Start();
			Connect();
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			CancelAndDisposeAutoscan();
		}

		public void SkipSelectManually()
		{
			// The scan is cancelled first, then the power source is cleared, then this screen
			// closes and the manual pairing screen is pushed.
			CancelAndDisposeAutoscan();
			RemoveDevice();
			screen.Close();
			Screens.Push(PairedDevicesScreenFactory.CreateScreen());
		}

		public void StartFirstRide()
		{
            // With the CustomTutorial flag on, the screen just closes; otherwise the tutorial
            // command is dispatched and this method does not close the screen.
            if (featureFlagManager.GetBool(FeatureFlag.CustomTutorial))
            {
                Close();
                return;
            }
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTutorialCommand());
		}

		public void Close()
		{
			CancelAndDisposeAutoscan();
			screen.Close();
		}

		private void CancelAndDisposeAutoscan()
		{
			// The Disposed check lets Close, skip and OnDestroy each call this without cancelling
			// a scan that has already been disposed.
			if (autoscanController != null && !autoscanController.Disposed) autoscanController.Cancel();
		}

		private void Connect()
		{
			// AutoscanCompleted is passed as the completion callback; the connecting page is shown
			// as soon as the scan object is created.
			autoscanController = new AutoscanController(AutoscanCompleted, AutoscanStartFromType.Onboarding);
			screen.ShowConnectingView();
		}

		private void AutoscanCompleted()
		{
			// Success is decided only by a cycling power source being present, not by any other
			// source the scan may have found.
			var devicePower = deviceSetManager.DeviceSet.GetSource(DeviceSourceType.CyclingPower);
			if (devicePower != null)
			{
                screen.ShowConnectedView(devicePower.Name);
				return;
			}

			RemoveDevice();
			screen.ShowErrorView();
		}

		private void RemoveDevice()
		{
			// The source is set to null before the release call, which then acts on the device
			// that was just removed from the set.
			deviceSetManager.SetSource(DeviceSourceType.CyclingPower, null);
			deviceSetManager.ReleaseRemovedDevices();
		}
	}
}
