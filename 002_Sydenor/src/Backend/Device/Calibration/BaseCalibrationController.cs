using System;

namespace Sydenor.Backend.Device.Calibration
{
    /// <summary>
    /// Follows one calibration run on a device; disposing it stops following.
    /// </summary>
    public abstract class BaseCalibrationController : IDisposable
    {
        protected BaseDevice Device { get; }

        public RollDownCalibrationStatus Status { get; protected set; } = RollDownCalibrationStatus.NotCalibrated;

        protected BaseCalibrationController(BaseDevice device)
        {
            Device = device;
        }

        public virtual void Dispose()
        {
        }
    }
}
