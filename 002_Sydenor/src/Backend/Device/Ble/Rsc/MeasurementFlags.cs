using System;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    /// <summary>
    /// The flags byte of the RSC Measurement characteristic (0x2A53).
    /// </summary>
    [Flags]
    public enum MeasurementFlags : byte
    {
        None = 0,
        InstantaneousStrideLengthPresent = 0x01,
        TotalDistancePresent = 0x02,
        Running = 0x04,
    }
}
