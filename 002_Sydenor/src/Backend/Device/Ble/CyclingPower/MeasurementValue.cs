using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// The Cycling Power Measurement characteristic: two flag bytes and the power (W, signed), then
    /// the fields the flags announce, in order: pedal power balance (bit 0, 1 byte), accumulated
    /// torque (bit 2, 2 bytes), wheel revolutions (bit 4, 4 + 2 bytes) and crank revolutions (bit 5,
    /// 2 + 2 bytes, event time in 1/1024 s). Later fields are not read.
    /// </summary>
    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.CyclingPowerMeasurement, data)
        {
            var flags = data is { Length: >= 2 } ? data.ToUInt16(0) : 0;
            var crankIndex = 4 + ((flags & 0x01) != 0 ? 1 : 0) + ((flags & 0x04) != 0 ? 2 : 0) + ((flags & 0x10) != 0 ? 6 : 0);
            if (data == null || data.Length < 4 || (flags & 0x20) != 0 && data.Length < crankIndex + 4)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            Power = (short)data.ToUInt16(2);
            if ((flags & 0x20) != 0)
            {
                CrankRevolutions = data.ToUInt16(crankIndex);
                CrankEventTime = data.ToUInt16(crankIndex + 2);
            }
        }

        public int Power { get; }
        public ushort? CrankRevolutions { get; }
        public ushort CrankEventTime { get; }
    }
}
