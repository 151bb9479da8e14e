/*
 * Exposes the optional fields of a MUOV bike data message as nullable values, where each property
 * checks the matching Has flag and yields null when the field was not sent. Angles, speed and
 * cadence arrive as fixed-point integers and are divided by the same factors listed in
 * MuovConstants (100 for angles and speed, 10 for cadence). A null message is rejected at
 * construction.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Muov
{
    /// <summary>
    /// Wraps Muov BikeDataMessage with nullable properties
    /// </summary>
    public sealed class MuovBikeData
    {
        private readonly BikeDataMessage msg;

        public MuovBikeData(BikeDataMessage msg)
        {
            this.msg = msg ?? throw new ArgumentNullException(nameof(msg));
        }

        public BikeStatus? Status => msg.HasStatus
            ? msg.Status
            : null;

        /// <summary>
        /// Raw values are hundredths of a degree, so a raw 1234 gives 12.34 degrees.
        /// </summary>
        public double? TiltAngleDegrees => msg.HasTiltAngle
            ? msg.TiltAngle / 100.0
            : null;

        public double? SteeringAngleDegrees => msg.HasSteerAngle
            ? msg.SteerAngle / 100.0
            : null;

        public int? LeftBrakePercent => msg.HasLeftBrake
            ? (int?)msg.LeftBrake
            : null;

        public int? RightBrakePercent => msg.HasRightBrake
            ? (int?)msg.RightBrake
            : null;

        public int? Power => msg.HasPower ? (int?)msg.Power : null;

        public double? SpeedKmh => msg.HasSpeed
            ? msg.Speed / 100.0
            : null;
        
        /// <summary>
        /// A missing speed stays null here because the division is lifted over the nullable value.
        /// A raw 3600 gives 36.0 km/h and then 10 m/s.
        /// </summary>
        public double? SpeedMs => SpeedKmh / 3.6;

        public double? CadenceRpm => msg.HasCadence
            ? msg.Cadence / 10.0
            : null;

        public int? FrontCranksetGearIndex => msg.HasFrontCrancksetGearIndex
            ? (int?)msg.FrontCrancksetGearIndex
            : null;

        public int? RearCranksetGearIndex => msg.HasRearCrancksetGearIndex
            ? (int?)msg.RearCrancksetGearIndex
            : null;

        /// <summary>
        /// Button status falls back to MuovButtonStatus.None instead of null. The raw value is
        /// narrowed to a byte before the enum cast.
        /// </summary>
        public MuovButtonStatus LeftButtonStatus => msg.HasLeftButtonStatus
            ? (MuovButtonStatus)(byte)msg.LeftButtonStatus
            : MuovButtonStatus.None;

        public MuovButtonStatus RightButtonStatus => msg.HasRightButtonStatus
            ? (MuovButtonStatus)(byte)msg.RightButtonStatus
            : MuovButtonStatus.None;
    }
}
