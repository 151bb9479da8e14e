/*
 * Wattbike model ids with fixed numbers, which the trailing comments repeat.
 */
namespace Sydenor.Backend.Device.Ble.Wattbike
{
    public enum Model
    {
        Atom0X1A = 26, // 26
        Pt0X1C = 28, // 28
        Nucleus0X1D = 29, // 29
        AtomX0X1E = 30 // 30
    }
}
