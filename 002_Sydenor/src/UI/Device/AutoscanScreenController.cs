/*
 * Runs the automatic device scan behind AutoscanScreen and, when the scan finishes or is
 * cancelled, replaces the screen with the paired devices screen. Start wires the screen's
 * CloseAction to Cancel. It then starts an AutoscanController only if the device adapter is on;
 * otherwise it moves on at once. CallerActionType and StartTrainingAction must be set before
 * Start. The first is passed to the scanner when it is built. The second is handed on to the
 * paired devices screen.
 */
using System;
using Caliburn.Micro;
using NodaTime;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Utils;
using PeldaRia.Logging;
using PeldaRia.UI;
using NLog;

namespace Sydenor.UI.Device
{
    public class AutoscanScreenController : AppScreenController
    {
        AutoscanScreen screen;
        
        AutoscanController scanController;

        DeviceSetManager deviceSetManager;

        public Action StartTrainingAction { get; set; }
        public AutoscanStartFromType CallerActionType { get; set; } = AutoscanStartFromType.StartTraining;

        protected override void Awake()
        {
            base.Awake();
            // Identifies this screen in crash reports as "auto_scan".
            SetCrashHandlerScreenName("auto_scan");
            
            deviceSetManager = IoC.Get<DeviceSetManager>();
            
            AddComponent<DeviceAdapterStatusController>();
            // Adapter status and Bluetooth permission checks run as sibling components on the same
            // object, alongside the scan.
            AddComponent<BlePermissionController>();
        }

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<AutoscanScreen>();
            
            screen.CloseAction += Cancel;

            if (deviceSetManager.DeviceAdapter.State == Backend.Device.DeviceAdapterState.On) {
                scanController = new AutoscanController(AutoscanCompleted, CallerActionType);
            } else {
                // With the adapter off, no scanner is created, scanController stays null, and the
                // paired devices screen appears straight away.
                AutoscanCompleted();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // The scanner exists only if the adapter was on in Start, hence the null-conditional.
            scanController?.Dispose();
        }

        void Cancel()
        {
            // Stops a running scan before leaving; when none was started, Cancel only navigates.
            if (scanController != null) {
                scanController.Cancel();
            }

            NavigatePairedDevicesScreen();
        }

        void AutoscanCompleted()
        {
            NavigatePairedDevicesScreen();
        }

        void NavigatePairedDevicesScreen()
        {
            // Closes this screen first, then pushes the paired devices screen, so both the cancel
            // and completion paths leave the scan screen off the stack.
            screen.Close();

            Screens.Push(
                PairedDevicesScreenFactory.CreateScreen(StartTrainingAction)
            );
        }
    }
}
