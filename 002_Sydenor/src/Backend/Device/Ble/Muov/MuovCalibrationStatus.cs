/*
 * Wraps a calibration status message, rejecting null, and passes its component and status straight
 * through. The progress details sit in a oneof whose active case (Tilt, Steer or Brake) decides
 * which properties can return values. Each getter checks ProgressCase and returns null when the
 * active case does not carry that field, so callers only need a null check. The ?. guards also
 * give null if the case is set but its sub-message is absent.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Muov
{
    /// <summary>
    /// Wraps one-of oneof CalibrationStatusMessage.
    /// </summary>
    public sealed class MuovCalibrationStatus
    {
        private readonly CalibrationStatusMessage msg;

        public MuovCalibrationStatus(CalibrationStatusMessage msg)
        {
            this.msg = msg ?? throw new ArgumentNullException(nameof(msg));
        }

        public CalibrationDevice Component => this.msg.Component;

        public CalibrationStatus Status => this.msg.Status;

        /// <summary>
        /// Progress [%] Safely retrieves Progress [%] based on the case.
        /// </summary>
        public uint? ProgressPercent
        {
            get
            {
                // Every calibration kind reports progress. Steer additionally supplies left, right
                // and total cycles, Brake supplies only the total, and Tilt supplies nothing
                // beyond progress.
                switch (msg.ProgressCase)
                {
                    case CalibrationStatusMessage.ProgressOneofCase.Tilt:
                        return msg.Tilt?.Progress;

                    case CalibrationStatusMessage.ProgressOneofCase.Steer:
                        return msg.Steer?.Progress;

                    case CalibrationStatusMessage.ProgressOneofCase.Brake:
                        return msg.Brake?.Progress;

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Left cycles for steer calibration.
        /// </summary>
        public uint? LeftCycles
        {
            get
            {
                // Only steer calibration tracks per-side cycles. A Brake case returns null here
                // even though it has a total cycle count.
                if (msg.ProgressCase != CalibrationStatusMessage.ProgressOneofCase.Steer)
                {
                    return null;
                }
         
                return msg.Steer?.LeftCycles;
            }
        }

        /// <summary>
        /// Right cycles for steer calibration.
        /// </summary>
        public uint? RightCycles
        {
            get
            {
                if (msg.ProgressCase != CalibrationStatusMessage.ProgressOneofCase.Steer)
                {
                    return null;
                }
                
                return msg.Steer?.RightCycles;
            }
        }

        /// <summary>
        /// TotalRequiredCycles used for steer/brake; null if none.
        /// </summary>
        public uint? TotalRequiredCycles
        {
            get
            {
                // The Tilt case and an unset oneof both reach default and return null.
                switch (msg.ProgressCase)
                {
                    case CalibrationStatusMessage.ProgressOneofCase.Steer:
                        return msg.Steer?.TotalRequiredCycles;

                    case CalibrationStatusMessage.ProgressOneofCase.Brake:
                        return msg.Brake?.TotalRequiredCycles;

                    default:
                        return null;
                }
            }
        }
    }
}
