// Stand-in for the Zwift device's generated protocol messages: the layout is not in the program, so nothing is parsed or written.
using System;

namespace Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer
{
    public static class ZwifthubReflection
    {
        public static Google.Protobuf.Reflection.FileDescriptor Descriptor =>
            throw new NotSupportedException("Zwift message layout is not in the program");
    }

    public sealed class StandInParser<T>
    {
        public T ParseFrom(byte[] data) => throw new NotSupportedException("Zwift message layout is not in the program");
    }

    public enum PlayButtonStatus { On, Off }

    public enum RideAnalogLocation { Left, Right }

    public sealed class ClickKeyPadStatus
    {
        public static StandInParser<ClickKeyPadStatus> Parser { get; } = new();
        public PlayButtonStatus ButtonPlus { get; set; }
        public PlayButtonStatus ButtonMinus { get; set; }
    }

    public sealed class RideAnalogKeyPress
    {
        public RideAnalogLocation Location { get; set; }
        public int AnalogValue { get; set; }
    }

    public sealed class RideKeyPadStatus
    {
        public static StandInParser<RideKeyPadStatus> Parser { get; } = new();
        public uint ButtonMap { get; set; }
        public RideAnalogKeyPress[] AnalogButtons { get; set; }
    }

    public sealed class PhysicalParam
    {
        public uint GearRatioX10000 { get; set; }
        public uint RiderWeightx100 { get; set; }
        public uint BikeWeightx100 { get; set; }
    }

    public sealed class SimulationParam
    {
        public int Wind { get; set; }
        public int InclineX100 { get; set; }
        public uint Crr { get; set; }
        public uint CWa { get; set; }
    }

    public sealed class HubCommand
    {
        public PhysicalParam Physical { get; set; }
        public SimulationParam Simulation { get; set; }
        public uint PowerTarget { get; set; }
        public byte[] ToByteArray() => throw new NotSupportedException("Zwift message layout is not in the program");
    }

    public sealed class HubRequest
    {
        public uint DataId { get; set; }
        public byte[] ToByteArray() => throw new NotSupportedException("Zwift message layout is not in the program");
    }

    public sealed class HubRidingData
    {
        public static StandInParser<HubRidingData> Parser { get; } = new();
        public uint Power { get; set; }
        public uint Cadence { get; set; }
        public uint SpeedX100 { get; set; }
        public uint HR { get; set; }
    }

    public sealed class DeviceInformationContent
    {
        public System.Collections.Generic.List<uint> ReplyData { get; } = new();
    }

    public sealed class DeviceInformationSubContent
    {
        public DeviceInformationContent Content { get; set; }
    }

    public sealed class DeviceInformation
    {
        public static StandInParser<DeviceInformation> Parser { get; } = new();
        public uint InformationId { get; set; }
        public DeviceInformationSubContent SubContent { get; set; }
    }
}
