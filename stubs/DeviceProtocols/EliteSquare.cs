// Stand-in for the Elite Square button bits: the bit layout is not in the program, so no button is named.
using System;

namespace Sydenor.Backend.Device.Ble.Elite
{
    [Flags]
    public enum EliteSquareButtons : uint { None }
}
