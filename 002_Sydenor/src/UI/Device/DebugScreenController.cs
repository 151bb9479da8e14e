/*
 * Drives the debug screen: it holds a target power and a target slope and, once per frame, writes
 * device status into the DebugScreen. About once a second it resends the active target to the bike
 * set's resistance controller. Whichever of AddPower or AddSlope was called last decides the mode,
 * and only that target is sent. Device, resistance controller and shifting controller are looked
 * up through the DeviceSetManager on each access, so they follow the current bike set. The screen
 * is closed in Start if no device is available.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Handles changes of target power done via <see cref="DebugScreen"/> and updates the <see cref="DebugScreen"/>
    /// with status of the current device.
    /// </summary>
    public class DebugScreenController : AppScreenController
    {
        private DebugScreen screen;
        
        /// <summary>
        /// Initial target in watts, sent once in Start.
        /// </summary>
        private int targetPower = 100;
        /// <summary>
        /// True sends targetPower; false sends targetSlope through the physics model.
        /// </summary>
        private bool powerMode = true;
        private DeviceSetManager deviceSetManager;
        private double targetSlope = 0.0;
        /// <summary>
        /// Time.time of the last send; Update resends when more than one second has passed since
        /// it.
        /// </summary>
        private float resistanceSetAttemptTimestamp;
        /// <summary>
        /// Each of these is evaluated on every access and becomes null as soon as any link in the
        /// chain is missing.
        /// </summary>
        private IShiftingController ShiftingController => ResistanceController?.ShiftingController;
        private BaseDevice Device => ResistanceController?.Device;
        private ResistanceController ResistanceController => deviceSetManager.BikeDeviceSet?.ResistanceController;

        private RiderPhysics physicalModel;

        protected override void Awake()
        {
            base.Awake();
            
            IUserProfile user = IoC.Get<IUserProfileManager>().GetUser();
            // The slope command needs a rider model; it uses the user's weight and the default
            // road bike properties.
            physicalModel = new RiderPhysics(user.Weight, BikePhysicalModelProperties.DefaultRoad);

            deviceSetManager = IoC.Get<DeviceSetManager>();
            this.SetCrashHandlerScreenName("device_debug");
        }

        protected override void Start()
        {
            base.Start();
            screen = GetComponent<DebugScreen>();

            // Leaves the screen straight away when there is no device to debug.
            if (Device == null)
            {
                log.Warn("Device not set or not connected, exiting Debug screen");
                screen.Close();
                return;
            }

            // The timestamp is set only when the call returns true; otherwise it stays 0, so
            // Update resends once Time.time passes 1.
            if (ResistanceController?.SetTargetPower(targetPower) ?? false)
            {
                resistanceSetAttemptTimestamp = UnityEngine.Time.time;
            }

            // The label shows "custom" when AppConfig supplies a priority string and "default"
            // when it is null or empty, followed by one line for each entry.
            screen.SetPriorities(
                $"Bike Controllable priorities ({(string.IsNullOrEmpty(AppConfig.BleBikeControllablePriorities) ? "default" : "custom")}):\n" +
                string.Join("\n", BleApiPriorities.BikeControllablePriorities.Select(x => x.ToLogString()))
            );
        }
        
        protected void Update()
        {
            // Guards against a device that was removed after Start, in which case nothing is
            // updated.
            if (Device == null)
            {
                return;
            }

            string deviceInfo =
                Device?.Name + "\n" +
                $"Status: {Device?.ConnectionStatus}\n" +
                $"Supported: {Device?.SupportedCommands}\n";

            if (Device is BleDevice bleDevice && bleDevice.RequiresStartTrainingSession())
            {
                deviceInfo += "Requires training session start\n";
            }
            
            deviceInfo += $"Cadence: {Device?.CurrentValue(SydenorAttribute.Cadence)?.Value}";

            screen.SetDeviceInfo(deviceInfo);
            screen.SetCurrentPower($"{Device?.CurrentValue(SydenorAttribute.Power)?.Value} W");
            screen.SetTargetPower($"{targetPower} W");
            // Shows the slope as a percentage with up to one decimal, so 0.03 appears as "3%" and
            // 0.005 as "0.5%".
            screen.SetTargetSlope($"{targetSlope * 100:#0.#}%");

            // Gear controls are shown only when a shifting controller exists and the resistance
            // controller reports virtual gearing support.
            if (ShiftingController != null)
            {
                screen.ShowVirtualGears(ResistanceController.SupportVirtualGearing);
                screen.SetTargetGear(ShiftingController.CurrentGear.Index, ShiftingController.CurrentGear.GearRatio);
            }
            else
            {
                screen.ShowVirtualGears(false);
            }

            // Sends the target again about once a second, even if it has not changed.
            if (UnityEngine.Time.time - resistanceSetAttemptTimestamp > 1)
            {
                // resend the request periodically
                if (powerMode)
                {
                    ResistanceController.SetTargetPower(targetPower);
                }
                else
                {
                    // In slope mode, when shifting is active, the current gear is set again before
                    // the slope is sent.
                    if (ShiftingController?.ShiftingActive == true)
                    {
                        ShiftingController.SetGear(ShiftingController.CurrentGear.Index);
                    }
                    ResistanceController.SetTargetSlope(physicalModel, targetSlope);
                }

                resistanceSetAttemptTimestamp = UnityEngine.Time.time;
            }
        }

        /// <summary>
        /// The plus gear button ends up calling ShiftDown; the call is skipped when there is no
        /// shifting controller.
        /// </summary>
        public void IncreaseGearRation()
        {
            ShiftingController?.ShiftDown();
        }

        public void DecreaseGearRation()
        {
            ShiftingController?.ShiftUp();
        }
        
        /// <summary>
        /// Values accumulate with no bounds check, and the target is only sent to the device on the
        /// next periodic resend.
        /// </summary>
        public void AddPower(int increment)
        {
            targetPower += increment;
            powerMode = true;
        }
        
        /// <summary>
        /// Steps of 0.01 build up as doubles; the label hides any rounding residue through its
        /// format string.
        /// </summary>
        public void AddSlope(double increment)
        {
            targetSlope += increment;
            powerMode = false;
        }
    }
}
