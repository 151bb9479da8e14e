/*
 * Decodes a Running Speed and Cadence measurement with flags in byte 0, speed in bytes 1–2 and
 * cadence in byte 3. Bytes after the fourth are ignored, and fewer than four bytes throw an
 * ArgumentException that includes the data in hex.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.RscMeasurement, data)
        {
            if (data == null || data.Length < 4)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            Flags = (MeasurementFlags) data.ToUInt8(0);
            // The 16-bit speed is in units of 1/256 m/s, so a raw 768 gives 3.0 m/s.
            Speed = data.ToUInt16(1) / 256.0;
            Cadence = data.ToUInt8(3);
        }

        public MeasurementFlags Flags { get; }
        
        /// <summary>
        /// Speed in m/s
        /// </summary>
        public double Speed { get; }
        
        /// <summary>
        /// Cadence in steps per minute
        /// </summary>
        public int Cadence { get; }
    }
}
