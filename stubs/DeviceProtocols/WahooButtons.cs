// Stand-in for the Wahoo shifter's button protocol: the byte layout is not in the program, so nothing is decoded.
using System;

namespace Sydenor.Backend.Device.Ble.Wahoo
{
    [Flags]
    public enum WahooBikeShifterButtonFlags : ushort { None }

    public sealed class ButtonsInfo
    {
        public ButtonsInfo(WahooBikeShifterButtonFlags flags, byte[] data) =>
            throw new NotSupportedException("Wahoo shifter message layout is not in the program");

        public bool C1 { get; }
        public bool C2 { get; }
        public bool C5 { get; }
        public bool C7 { get; }
        public bool C8 { get; }
        public bool C11 { get; }
        public bool C12 { get; }
        public bool C13 { get; }
        public bool C14 { get; }
        public bool C15 { get; }
    }
}
