/*
 * Runs a roll-down calibration in which the rider must first hold a speed. The constructor
 * subscribes to samples and asks at once for the device's parameters, so parameters and status
 * both arrive through command callbacks. Each speed sample then either times the in-range hold
 * during WarmUp or polls the device's status during Initializing and InProgress. Dispose
 * unsubscribes and sends a stop when a calibration is under way.
 */
using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Calibration
{
    /// <summary>
    /// The speed range the rider must hold, and for how long, before the roll-down starts.
    /// </summary>
    public class RollDownCalibrationParameters(double requiredSpeedMin, double requiredSpeedMax, TimeSpan keepSpeedDuration)
    {
        public double RequiredSpeedMin { get; } = requiredSpeedMin;

        public double RequiredSpeedMax { get; } = requiredSpeedMax;

        public TimeSpan KeepSpeedDuration { get; } = keepSpeedDuration;
    }

    /// <summary>
    /// Keep-speed roll-down: the device's parameters are read, then warm-up starts; once the speed
    /// has stayed in the required range for the whole keep-speed time the roll-down is started and
    /// the device's status followed on each speed sample until it ends.
    /// </summary>
    public class KeepSpeedCalibrationController : BaseCalibrationController
    {
        /// <summary>
        /// Null while the speed is out of range or timing has not yet started.
        /// </summary>
        private TimeSpan? inRangeSince;

        public RollDownCalibrationParameters Parameters { get; private set; }

        public double CalibrationSpeed { get; private set; }

        /// <summary>
        /// For example, with a 10 s hold begun 4 s ago, 6 s remain. The result goes negative once
        /// the hold time has passed.
        /// </summary>
        public TimeSpan TimeToFinishKeepSpeed =>
            Parameters == null ? TimeSpan.Zero
            : inRangeSince == null ? Parameters.KeepSpeedDuration
            : Parameters.KeepSpeedDuration - (Clock.Now - inRangeSince.Value);

        public KeepSpeedCalibrationController(BaseDevice device) : base(device)
        {
            Device.SampleChanged += OnSample;
            Device.SendCommand(new Command(CommandType.GetRollDownCalibrationParameters, null, (status, data) =>
            {
                if (!status.IsSuccess || data is not RollDownCalibrationParameters parameters)
                {
                    Status = RollDownCalibrationStatus.NotSupported;
                    return;
                }

                Parameters = parameters;
                Send(CommandType.WarmupRollDownCalibration, RollDownCalibrationStatus.WarmUp);
            }));
        }

        /// <summary>
        /// Status changes only when the device answers: on success it moves to next, otherwise to
        /// Failed.
        /// </summary>
        private void Send(CommandType type, RollDownCalibrationStatus next) =>
            Device.SendCommand(new Command(type, null, (status, _) =>
                Status = status.IsSuccess ? next : RollDownCalibrationStatus.Failed));

        private void OnSample(object sender, TrainingSample sample)
        {
            if (sample.Type != SydenorAttribute.Speed)
            {
                return;
            }

            CalibrationSpeed = sample.Value;
            switch (Status)
            {
                case RollDownCalibrationStatus.WarmUp:
                    // Both bounds are inclusive. Any sample outside them restarts the hold, so the
                    // speed must stay in range without a break.
                    if (CalibrationSpeed < Parameters.RequiredSpeedMin || CalibrationSpeed > Parameters.RequiredSpeedMax)
                    {
                        inRangeSince = null;
                    }
                    else if (inRangeSince == null)
                    {
                        // The first in-range sample only starts timing. The roll-down starts on
                        // the first sample at or after the end of the hold, so with a 10 s hold
                        // and samples from t=0 it starts on the first sample at or after t=10.
                        inRangeSince = Clock.Now;
                    }
                    else if (TimeToFinishKeepSpeed <= TimeSpan.Zero)
                    {
                        // Status stays WarmUp until the start is answered. Clearing the timer
                        // means a second start can only follow another full hold.
                        inRangeSince = null;
                        Send(CommandType.StartRollDownCalibration, RollDownCalibrationStatus.Initializing);
                    }
                    break;
                case RollDownCalibrationStatus.Initializing:
                case RollDownCalibrationStatus.InProgress:
                    // One status request is sent per speed sample. A failed request leaves Status
                    // unchanged.
                    Device.SendCommand(new Command(CommandType.GetRollDownCalibrationStatus, null, (status, data) =>
                    {
                        if (status.IsSuccess && data is RollDownCalibrationStatus reported)
                        {
                            Status = reported;
                        }
                    }));
                    break;
            }
        }

        public override void Dispose()
        {
            Device.SampleChanged -= OnSample;
            // Stop is sent only while a calibration is active.
            if (Status is RollDownCalibrationStatus.WarmUp or RollDownCalibrationStatus.Initializing or RollDownCalibrationStatus.InProgress)
            {
                Device.SendCommand(new Command(CommandType.StopRollDownCalibration));
            }
        }
    }
}
