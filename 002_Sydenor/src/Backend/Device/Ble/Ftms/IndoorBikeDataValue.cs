using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// The Indoor Bike Data characteristic: two flag bytes, then the fields the flags announce, in
    /// order. Speed (0.01 km/h) is there when bit 0 is clear; then average speed (bit 1), cadence
    /// (bit 2, 0.5 rpm), average cadence (bit 3), total distance (bit 4, 3 bytes), resistance level
    /// (bit 5), power (bit 6, signed W), average power (bit 7), expended energy (bit 8, 5 bytes) and
    /// heart rate (bit 9, 1 byte). Later fields are not read.
    /// </summary>
    public class IndoorBikeDataValue : SuccessOnlyCharacteristicValue
    {
        private static readonly int[] FieldSizes = { 2, 2, 2, 2, 3, 2, 2, 2, 5, 1 };

        public IndoorBikeDataValue(byte[] data) : base(BleApi.Characteristics.IndoorBikeData, data)
        {
            if (data == null || data.Length < 2)
            {
                throw Invalid(data);
            }

            var flags = data.ToUInt16(0) ^ 0x0001;
            var index = 2;
            for (var bit = 0; bit < FieldSizes.Length; bit++)
            {
                if ((flags & 1 << bit) == 0)
                {
                    continue;
                }

                if (data.Length < index + FieldSizes[bit])
                {
                    throw Invalid(data);
                }

                switch (bit)
                {
                    case 0:
                        Speed = data.ToUInt16(index) / 100.0;
                        break;
                    case 2:
                        Cadence = data.ToUInt16(index) / 2.0;
                        break;
                    case 6:
                        Power = (short)data.ToUInt16(index);
                        break;
                    case 9:
                        HeartRate = data.ToUInt8(index);
                        break;
                }

                index += FieldSizes[bit];
            }
        }

        /// <summary>
        /// km/h
        /// </summary>
        public double? Speed { get; }
        public double? Cadence { get; }
        public int? Power { get; }
        public int? HeartRate { get; }

        private ArgumentException Invalid(byte[] data) =>
            new("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
    }
}
