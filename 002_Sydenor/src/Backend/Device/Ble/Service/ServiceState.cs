using System;

namespace Sydenor.Backend.Device.Ble.Service
{
    public enum ServiceState
    {
        Discovering,
        Ready,
        Failed
    }

    /// <summary>
    /// Device-specific corrections a service applies to what it reads (Ch*) or sends (Cmd*).
    /// </summary>
    [Flags]
    public enum FixType
    {
        None = 0,
        CmdCapSlopeNegativeMinThreshold = 1,
        CmdBhFitnessSlopeLogic = 1 << 1,
    }
}
