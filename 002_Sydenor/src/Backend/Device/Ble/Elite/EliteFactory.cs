// Stand-in for the Elite brake packets: their layout is not in the program, so no packet is built.
using System;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public static class EliteFactory
    {
        public static byte[] SetSystemWeightPacket(SystemWeightParams p) => throw NotInProgram();

        public static byte[] SetPowerPacket(PowerParams p) => throw NotInProgram();

        public static byte[] SetSimPacket(SimModeParams p) => throw NotInProgram();

        internal static NotSupportedException NotInProgram() =>
            new("Elite brake packet layout is not in the program");
    }
}
