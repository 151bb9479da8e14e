using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Csc
{
    /// <summary>
    /// The CSC Measurement characteristic: a flags byte, then the wheel revolutions (4 bytes) and
    /// last wheel event time when bit 0 is set, then the crank revolutions (2 bytes) and last crank
    /// event time when bit 1 is set; event times in 1/1024 s.
    /// </summary>
    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.CscMeasurement, data)
        {
            var flags = data is { Length: > 0 } ? data[0] : 0;
            if (data == null || data.Length < 1 + ((flags & 0x01) != 0 ? 6 : 0) + ((flags & 0x02) != 0 ? 4 : 0))
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            var index = 1;
            if ((flags & 0x01) != 0)
            {
                WheelRevolutions = data.ToUInt32(index);
                WheelEventTime = data.ToUInt16(index + 4);
                index += 6;
            }

            if ((flags & 0x02) != 0)
            {
                CrankRevolutions = data.ToUInt16(index);
                CrankEventTime = data.ToUInt16(index + 2);
            }
        }

        public uint? WheelRevolutions { get; }
        public ushort WheelEventTime { get; }
        public ushort? CrankRevolutions { get; }
        public ushort CrankEventTime { get; }
    }
}
