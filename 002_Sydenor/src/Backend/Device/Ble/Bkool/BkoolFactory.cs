// Stand-in for the Bkool trainer's packets and notifications: their layout is not in the program, so nothing is built or decoded.
using System;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Bkool
{
    /// <summary>
    /// Pairs each fitness-equipment params type with a byte-array creation method; TrackParams goes
    /// to the slope packet.
    /// </summary>
    public static class BkoolFactory
    {
        public static byte[] CreateUserConfigurationPacket(UserConfigurationParams p) => throw NotInProgram();
        public static byte[] CreatePowerPacket(PowerParams p) => throw NotInProgram();
        public static byte[] CreateSlopePacket(TrackParams p) => throw NotInProgram();
        public static byte[] CreateWindPacket(WindParams p) => throw NotInProgram();
        public static byte[] CreateBasicResistancePacket(BasicResistanceParams p) => throw NotInProgram();

        internal static NotSupportedException NotInProgram() => new("Bkool message layout is not in the program");
    }

    /// <summary>
    /// Value type for the vendor status characteristic, which is handed to the base constructor
    /// with the raw bytes.
    /// </summary>
    public class BkoolUserWeightRequestValue : SuccessOnlyCharacteristicValue
    {
        public BkoolUserWeightRequestValue(byte[] data) : base(BleApi.Characteristics.BkoolStatus, data) =>
            throw BkoolFactory.NotInProgram();

        public bool UserWeightNeeded { get; }
    }

    /// <summary>
    /// Value type for the vendor magnitude characteristic, exposing power, speed and cadence as
    /// read-only properties.
    /// </summary>
    public class BkoolMagnitudeValue : SuccessOnlyCharacteristicValue
    {
        public BkoolMagnitudeValue(byte[] data) : base(BleApi.Characteristics.BkoolMagnitude, data) =>
            throw BkoolFactory.NotInProgram();

        public int Power { get; }
        public double Speed { get; }
        public int Cadence { get; }
    }
}
