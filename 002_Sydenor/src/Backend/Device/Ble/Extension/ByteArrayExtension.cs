using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Extension
{
    /// <summary>
    /// Reads characteristic payloads; numbers are little-endian as BLE sends them.
    /// </summary>
    public static class ByteArrayExtension
    {
        public static byte ToUInt8(this byte[] data, int index) => BitConvertHelper.ToUInt8(data, index);

        public static ushort ToUInt16(this byte[] data, int index) => BitConvertHelper.ToUInt16(data, index);

        public static short ToInt16(this byte[] data, int index) => (short)BitConvertHelper.ToUInt16(data, index);

        public static uint ToUInt32(this byte[] data, int index) => BitConvertHelper.ToUInt32(data, index);

        public static string ToHexString(this byte[] data) => data == null ? string.Empty : BitConverter.ToString(data);

        public static string ToLogString(this Guid id) => id.ToString().ToUpperInvariant();
    }
}
