/*
 * Extension methods that read unsigned little-endian integers at a byte offset, plus byte-order
 * swaps and a hex dump.
 */
namespace PeldaRia.Utils
{
    /// <summary>
    /// Reads little-endian numbers from byte buffers, as BLE and ANT+ send them.
    /// </summary>
    public static class BitConvertHelper
    {
        public static byte ToUInt8(this byte[] data, int index) => data[index];

        /// <summary>
        /// Low byte first, so bytes 0x34, 0x12 give 0x1234.
        /// </summary>
        public static ushort ToUInt16(this byte[] data, int index) => (ushort)(data[index] | data[index + 1] << 8);

        public static uint ToUInt32(this byte[] data, int index) =>
            (uint)(data[index] | data[index + 1] << 8 | data[index + 2] << 16 | data[index + 3] << 24);

        /// <summary>
        /// A null array gives an empty string; otherwise the bytes come out as hyphen-separated
        /// pairs, such as 0A-FF.
        /// </summary>
        public static string ToHexString(this byte[] data) => data == null ? string.Empty : System.BitConverter.ToString(data);

        public static ushort SwapBytes(ushort value) => (ushort)(value >> 8 | value << 8);

        /// <summary>
        /// Reverses all four bytes, so 0x11223344 becomes 0x44332211.
        /// </summary>
        public static uint SwapBytes(uint value) =>
            value >> 24 | (value >> 8 & 0xFF00) | (value << 8 & 0xFF0000) | value << 24;
    }
}
