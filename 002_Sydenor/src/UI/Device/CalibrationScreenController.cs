/*
 * Drives device calibration for CalibrationScreen. SetDevice must be called exactly once, before
 * Start; otherwise Start finds no device and closes the screen. SetDevice asks the device for its
 * calibration type by command. The reply callback creates a KeepSpeedCalibrationController only
 * for the keep-speed type. Update then polls that controller every frame and turns its status into
 * the screen's text. The calibration controller is disposed with this component.
 */
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using static Sydenor.Backend.Utils.Units;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.Device {
    public class CalibrationScreenController : AppScreenController {
        private CalibrationScreen screen;
        private BaseCalibrationController calibrationController;
        private BaseDevice device;

        protected override void Start() {
            base.Start();
            this.screen = GetComponent<CalibrationScreen>();

            // A device that is missing or has disconnected since being set ends the screen before
            // any status is shown.
            if (this.device == null || !this.device.IsConnected) {
                log.Warn("Device not set or not connected, exiting Calibration screen");
                screen.Close();
                return;
            }
        }

        protected void Update() {
            // Until the device's reply creates a controller, and after an error or an unsupported
            // type reply, nothing is written and the label keeps its last text.
            if (calibrationController == null) {
                return;
            }
            if (calibrationController is KeepSpeedCalibrationController c) {
                switch (c.Status) {
                    case RollDownCalibrationStatus.NotSupported:
                        screen.SetStatus("Calibration not supported");
                        return;
                    case RollDownCalibrationStatus.NotCalibrated:
                        screen.SetStatus("Not calibrated yet");
                        return;
                    case RollDownCalibrationStatus.WarmUp: {
                        // Speed counts as in range when it lies within the required minimum and
                        // maximum, ends included: with a range of 20 to 25 and a speed of 22,
                        // keepSpeed is true and the remaining hold time is shown.
                        var keepSpeed = c.Parameters.RequiredSpeedMin <= c.CalibrationSpeed && c.CalibrationSpeed <= c.Parameters.RequiredSpeedMax;
                        screen.SetStatus(
                            ("Calibration warm up"
                             + $"\nCurrent speed: {c.CalibrationSpeed.FormatSpeed(UnitSystem.Metric)}"
                             + $"\nKeep speed in range {c.Parameters.RequiredSpeedMin.FormatSpeedParts(UnitSystem.Metric)[0]} - {c.Parameters.RequiredSpeedMax.FormatSpeed(UnitSystem.Metric)}"
                             + $"\n{(keepSpeed ? $"Continue next {TimeFormatter.Format(c.TimeToFinishKeepSpeed.TotalSeconds, TimeFormat.Style4)} seconds" : "")}"
                            )
                        );
                        return;
                    }
                    case RollDownCalibrationStatus.Initializing:
                        screen.SetStatus(
                            ("Initializing calibration"
                             + $"\nCurrent speed: {c.CalibrationSpeed.FormatSpeed(UnitSystem.Metric)}"
                             + $"\nKeep speed in range {c.Parameters.RequiredSpeedMin.FormatSpeedParts(UnitSystem.Metric)[0]} - {c.Parameters.RequiredSpeedMax.FormatSpeed(UnitSystem.Metric)}"
                             + "\n"
                            )
                        );
                        return;
                    case RollDownCalibrationStatus.InProgress:
                        screen.SetStatus(
                            ("Stop pedalling, calibration in progress"
                             + $"\nCurrent speed: {c.CalibrationSpeed.FormatSpeed(UnitSystem.Metric)}"
                             + "\n"
                            )
                        );
                        return;
                    case RollDownCalibrationStatus.Success:
                        screen.SetStatus("Calibration succeeded, exit the screen");
                        return;
                    case RollDownCalibrationStatus.Failed:
                        screen.SetStatus("Calibration failed, exit the screen and retry please");
                        return;
                }
            } else {
                screen.SetStatus($"Calibration {calibrationController.GetType()} not supported");
                return;
            }
            // Reached only when the keep-speed status matches none of the cases above.
            screen.SetStatus($"Unknown calibration controller status: {calibrationController.Status}");
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            calibrationController?.Dispose();
        }

        public void SetDevice(BaseDevice baseDevice) {
            // A second call throws before touching the device, so the calibration command is sent
            // at most once.
            if (device != null) {
                throw new System.InvalidOperationException("Device can be set just once");
            }
            this.device = baseDevice ?? throw new System.ArgumentException("Device cannot be null");
            this.device.SendCommand(CommandFactory.GetCalibrationType((status, type) => {
                // A failed reply or a null type is logged and leaves calibrationController null.
                if (!status.IsSuccess || type == null) {
                    log.Error("Unable to get calibration type from device {Device}", this.device.Name);
                    return;
                }

                switch (type) {
                    case RollDownCalibrationType.HitSpeed:
                        // Logs a warning and creates no controller for hit-speed calibration, so
                        // Update keeps returning early.
                        this.log.Warn("Hit speed calibration not implemented yet");
                        break;
                    case RollDownCalibrationType.KeepSpeed:
                        this.calibrationController = new KeepSpeedCalibrationController(this.device);
                        break;
                    default:
                        // Any other calibration type throws inside the command callback.
                        throw new System.ArgumentOutOfRangeException();
                }
            }));
        }
    }
}
