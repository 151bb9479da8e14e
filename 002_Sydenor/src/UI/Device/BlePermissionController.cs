/*
 * Checks Bluetooth permission when the screen starts and asks the user for it if missing, but only
 * on platforms where PlatformMethods says a location permission check applies. The platform
 * service is resolved in Awake so it is ready when Start runs.
 */
using NLog;
using Sydenor.Backend.PlatformSpecific;
using PeldaRia.Logging;
using UnityEngine;
using Logger = NLog.Logger;

namespace Sydenor.UI.Device {
    public class BlePermissionController : MonoBehaviour {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private PlatformMethods platformMethods;

        private void Awake() {
            platformMethods = Caliburn.Micro.IoC.Get<PlatformMethods>();
        }

        void Start() {
            if (this.platformMethods.ShouldCheckLocationPermission()) {
                this.CheckBluetoothPermission();
            }
        }

        private void CheckBluetoothPermission() {
            Log.Debug("Try to check Bluetooth permissions...");
            if (this.platformMethods.CheckBluetoothPermission()) {
                Log.Info("App has all Bluetooth permissions");
            } else {
                Log.Info("App has not any Bluetooth permissions, try to ask.");
                this.AskForBlePermission();
            }
        }

        private void AskForBlePermission() {
            Log.Info("App ask for Bluetooth permissions...");
            try {
                // A failed request is logged as a warning and swallowed, so the screen keeps
                // running without the permission.
                this.platformMethods.AskBluetoothPermission();
            } catch (System.Exception e) {
                Log.Warn(e,"Failed to obtain authorization for Bluetooth: {Cause}", e.Message);
            }
        }
    }
}
