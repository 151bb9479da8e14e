/*
 * While enabled, polls backend managers every half second and pushes the network state, trainer
 * readiness, and power, cadence and heart-rate readings into the SensorsView on the same
 * GameObject. The managers come from the IoC container in Awake. Polling starts in OnEnable and is
 * cancelled in OnDisable and OnDestroy, while Start runs one immediate update followed by a forced
 * layout. The controller also opens the paired-devices screen when the view's sensor button is
 * clicked.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.User;
using Sydenor.UI;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

using Caliburn.Micro;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class SensorsViewController : ViewController
    {
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(.5);
        private DeviceSetManager deviceSetManager;
        private IUserProfileManager userProfileManager;
        private INetworkCheckingManager networkCheckingManager;

        private SensorsView view;

        protected override void Awake()
        {
            base.Awake();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            networkCheckingManager = IoC.Get<INetworkCheckingManager>();
            view = GetComponent<SensorsView>();
        }

        private void OnEnable()
        {
            var interval = (float)UpdateInterval.TotalSeconds;
            // The first repeat fires only after one full interval, so the direct call in Start
            // fills the view before then.
            InvokeRepeating(nameof(UpdateValues), interval, interval);
        }

        protected override void Start()
        {
            base.Start();
            UpdateValues();
            // Forces a layout now, so the groups reflect the first readings without waiting for a
            // later layout pass.
            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }

        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateValues));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            CancelInvoke(nameof(UpdateValues));
        }

        private void UpdateValues()
        {
            view.UpdateNetworkConnection(networkCheckingManager.CurrentStatus.IsNetworkConnected);
            view.UpdateTrainerReady(deviceSetManager.BikeDeviceSet.ReadyForTraining);
            
            UpdateAttributeValue(UiSydenorAttribute.Power);
            UpdateAttributeValue(UiSydenorAttribute.Cadence);
            UpdateAttributeValue(UiSydenorAttribute.HeartRate);
        }

        private void UpdateAttributeValue(UiSydenorAttribute attribute)
        {
            // connected comes back through the out parameter. A NaN value with connected true
            // shows the sensor as connected with no reading.
            var value = deviceSetManager.GetCurrentValue(attribute, userProfileManager.GetUser(), userProfileManager.GetUserZones(), out var connected);
            view.UpdateSensorIcon(attribute, connected, value);
        }

        public void GoToSensorsScreen()
        {
            Screens.Push(PairedDevicesScreenFactory.CreateScreen());
        }
    }
}
