// Part of the ANT+ radio stand-in (a device, not rebuilt): the channel id an ANT device address holds, and the ANT+ device types.
namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// ANT+ device profile numbers. Hub and PowerBeam have no public profile number and follow the last one.
    /// </summary>
    public enum AntDeviceType : byte
    {
        BikePower = 11,
        RemoteControl = 16,
        FitnessEquipment = 17,
        HeartRate = 120,
        SpeedAndCadence = 121,
        CadenceOnly = 122,
        SpeedOnly = 123,
        StrideSpeedAndDistance = 124,
        Hub,
        PowerBeam,
    }

    /// <summary>
    /// Device number, device type and transmission type packed in one int (type in bits 16-22, pairing bit 23 dropped).
    /// </summary>
    public readonly struct AntChannelId
    {
        public AntChannelId(ushort deviceNumber, AntDeviceType deviceTypeId, byte transmissionType)
        {
            DeviceNumber = deviceNumber;
            DeviceTypeId = deviceTypeId;
            TransmissionType = transmissionType;
        }

        public ushort DeviceNumber { get; }
        public AntDeviceType DeviceTypeId { get; }
        public byte TransmissionType { get; }

        public static AntChannelId FromString(string address)
        {
            int.TryParse(address, out var value);
            return new AntChannelId((ushort)value, (AntDeviceType)((value >> 16) & 0x7F), (byte)(value >> 24));
        }

        public override string ToString() => ((TransmissionType << 24) | ((int)DeviceTypeId << 16) | DeviceNumber).ToString();
    }
}
