/*
 * Tests whether the highest bit of a single byte is set.
 */
namespace Sydenor.Backend.Device.Ble.Wahoo
{
    internal static class WahooFlagUtils
    {
        public static bool IsBit7Set(byte value)
        {
            // Masks with 0x80, so 0x85 gives true and 0x7F gives false.
            return (value & 0b10000000) != 0;
        }
    }
}
