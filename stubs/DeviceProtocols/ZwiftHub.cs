// Stand-in for the Zwift device's generated protocol messages: the layout is not in the program, so nothing is parsed or written.
using System;

namespace Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer
{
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

    public sealed class HubCommand
    {
        public byte[] ToByteArray() => throw new NotSupportedException("Zwift message layout is not in the program");
    }
}
