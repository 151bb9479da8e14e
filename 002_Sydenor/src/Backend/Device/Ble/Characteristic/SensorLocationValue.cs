/*
 * Parses the one-byte Sensor Location characteristic into a SensorLocation value and rejects empty
 * or null data.
 */
using System;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
    /// <summary>
    /// The Sensor Location characteristic: one byte naming where the sensor sits.
    /// </summary>
    public class SensorLocationValue : SuccessOnlyCharacteristicValue
    {
        public SensorLocationValue(byte[] data) : base(BleApi.Characteristics.SensorLocation, data)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            // Only the first byte is read and any extra bytes are ignored. A byte with no named
            // member still casts.
            SensorLocation = (SensorLocation)data.ToUInt8(0);
        }

        public SensorLocation SensorLocation { get; }
    }
}
