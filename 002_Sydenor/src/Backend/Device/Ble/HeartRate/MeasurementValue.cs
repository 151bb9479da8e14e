using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    /// <summary>
    /// The Heart Rate Measurement characteristic: a flags byte, then the heart rate in beats per
    /// minute, one byte wide or two when flag bit 0 is set. Energy and RR intervals that may follow
    /// are not read.
    /// </summary>
    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.HrMeasurement, data)
        {
            var wide = data is { Length: > 0 } && (data[0] & 0x01) != 0;
            if (data == null || data.Length < (wide ? 3 : 2))
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            HeartRate = wide ? data.ToUInt16(1) : data.ToUInt8(1);
        }

        public int HeartRate { get; }
    }
}
