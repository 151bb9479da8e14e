/*
 * Roll-down calibration modes and the status codes a calibration reports, from not supported
 * through warm-up and progress to success or failure.
 */
namespace Sydenor.Backend.Device.Calibration
{
    public enum RollDownCalibrationType
    {
        HitSpeed = 0x00, 
        KeepSpeed = 0x01
    }

    public enum RollDownCalibrationStatus
    {
        NotSupported = 0x00,
        NotCalibrated = 0x01,
        WarmUp = 0x02,
        Initializing = 0x03,
        InProgress = 0x04,
        Success = 0x05,
        Failed = 0x06
    }
}
