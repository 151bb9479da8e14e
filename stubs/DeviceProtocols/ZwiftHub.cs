// Stand-in for the Zwift device's generated protocol messages. The program holds no layout for them, so these write and
// parse their fields in a layout of the stand-ins' own, which the stand-in trainer (StandInSensors.cs) uses too: a
// message is its fields one after another, each a tag byte (the field's number here, from 1 in the order the class
// declares them), a length byte and the value: a number as 4 bytes little-endian, a message as its own bytes; a list
// repeats its tag; a field at 0 or null is left out and reads back as 0 or null, and an unknown tag is skipped.
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer
{
    public static class ZwifthubReflection
    {
        /// <summary>
        /// Generated protobuf reflection code returns the file's descriptor here; this stub always
        /// throws NotSupportedException, so any code that reads the descriptor fails.
        /// </summary>
        public static Google.Protobuf.Reflection.FileDescriptor Descriptor =>
            throw new NotSupportedException("Zwift message layout is not in the program");
    }

    public sealed class StandInParser<T>(Func<byte[], T> parse)
    {
        public T ParseFrom(byte[] data) => parse(data);
    }

    /// <summary>
    /// The stand-ins' field layout (see the top of this file).
    /// </summary>
    internal sealed class StandInFields
    {
        private readonly List<byte> bytes = new();

        public StandInFields Put(byte tag, uint value) => value == 0 ? this : Put(tag, BitConverter.GetBytes(value));

        public StandInFields Put(byte tag, int value) => Put(tag, unchecked((uint)value));

        public StandInFields Put(byte tag, byte[] message)
        {
            if (message == null)
            {
                return this;
            }

            bytes.Add(tag);
            // Protobuf writes a length-delimited field's length as a varint with no 255-byte cap,
            // but this checked cast throws OverflowException for any nested message longer than
            // 255 bytes.
            bytes.Add(checked((byte)message.Length));
            bytes.AddRange(message);
            return this;
        }

        public byte[] ToArray() => bytes.ToArray();

        public static IEnumerable<(byte Tag, byte[] Value)> Read(byte[] data)
        {
            for (var i = 0; i < data.Length; i += 2 + data[i + 1])
            {
                if (i + 2 > data.Length || i + 2 + data[i + 1] > data.Length)
                {
                    // Google.Protobuf reports a truncated message with
                    // InvalidProtocolBufferException, while this stub throws FormatException, so
                    // handlers that catch the protobuf exception will not see it.
                    throw new FormatException("Zwift message is cut short");
                }

                yield return (data[i], data.AsSpan(i + 2, data[i + 1]).ToArray());
            }
        }

        public static uint UInt(byte[] value) => BitConverter.ToUInt32(value, 0);

        public static int Int(byte[] value) => BitConverter.ToInt32(value, 0);
    }

    public enum PlayButtonStatus { On, Off }

    public enum RideAnalogLocation { Left, Right }

    public sealed class ClickKeyPadStatus
    {
        public static StandInParser<ClickKeyPadStatus> Parser { get; } = new(data =>
        {
            var message = new ClickKeyPadStatus();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.ButtonPlus = (PlayButtonStatus)StandInFields.Int(value);
                else if (tag == 2) message.ButtonMinus = (PlayButtonStatus)StandInFields.Int(value);
            }

            return message;
        });

        public PlayButtonStatus ButtonPlus { get; set; }
        public PlayButtonStatus ButtonMinus { get; set; }
    }

    public sealed class RideAnalogKeyPress
    {
        public RideAnalogLocation Location { get; set; }
        public int AnalogValue { get; set; }

        internal static RideAnalogKeyPress Read(byte[] data)
        {
            var message = new RideAnalogKeyPress();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.Location = (RideAnalogLocation)StandInFields.Int(value);
                else if (tag == 2) message.AnalogValue = StandInFields.Int(value);
            }

            return message;
        }
    }

    public sealed class RideKeyPadStatus
    {
        public static StandInParser<RideKeyPadStatus> Parser { get; } = new(data =>
        {
            var message = new RideKeyPadStatus();
            var analogButtons = new List<RideAnalogKeyPress>();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.ButtonMap = StandInFields.UInt(value);
                else if (tag == 2) analogButtons.Add(RideAnalogKeyPress.Read(value));
            }

            message.AnalogButtons = analogButtons.ToArray();
            return message;
        });

        public uint ButtonMap { get; set; }
        /// <summary>
        /// Generated protobuf code exposes a repeated field as a read-only RepeatedField that is
        /// never null, whereas this stub uses a settable array that stays null on a message built
        /// by hand rather than by Parser.
        /// </summary>
        public RideAnalogKeyPress[] AnalogButtons { get; set; }    }

    public sealed class PhysicalParam
    {
        public uint GearRatioX10000 { get; set; }
        public uint RiderWeightx100 { get; set; }
        public uint BikeWeightx100 { get; set; }

        public byte[] ToByteArray() => new StandInFields().Put(1, GearRatioX10000).Put(2, RiderWeightx100).Put(3, BikeWeightx100).ToArray();

        internal static PhysicalParam Read(byte[] data)
        {
            var message = new PhysicalParam();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.GearRatioX10000 = StandInFields.UInt(value);
                else if (tag == 2) message.RiderWeightx100 = StandInFields.UInt(value);
                else if (tag == 3) message.BikeWeightx100 = StandInFields.UInt(value);
            }

            return message;
        }
    }

    public sealed class SimulationParam
    {
        public int Wind { get; set; }
        public int InclineX100 { get; set; }
        public uint Crr { get; set; }
        public uint CWa { get; set; }

        public byte[] ToByteArray() => new StandInFields().Put(1, Wind).Put(2, InclineX100).Put(3, Crr).Put(4, CWa).ToArray();

        internal static SimulationParam Read(byte[] data)
        {
            var message = new SimulationParam();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.Wind = StandInFields.Int(value);
                else if (tag == 2) message.InclineX100 = StandInFields.Int(value);
                else if (tag == 3) message.Crr = StandInFields.UInt(value);
                else if (tag == 4) message.CWa = StandInFields.UInt(value);
            }

            return message;
        }
    }

    public sealed class HubCommand
    {
        public static StandInParser<HubCommand> Parser { get; } = new(data =>
        {
            var message = new HubCommand();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.Physical = PhysicalParam.Read(value);
                else if (tag == 2) message.Simulation = SimulationParam.Read(value);
                else if (tag == 3) message.PowerTarget = StandInFields.UInt(value);
            }

            return message;
        });

        public PhysicalParam Physical { get; set; }
        public SimulationParam Simulation { get; set; }
        public uint PowerTarget { get; set; }

        public byte[] ToByteArray() =>
            new StandInFields().Put(1, Physical?.ToByteArray()).Put(2, Simulation?.ToByteArray()).Put(3, PowerTarget).ToArray();
    }

    public sealed class HubRequest
    {
        public static StandInParser<HubRequest> Parser { get; } = new(data =>
        {
            var message = new HubRequest();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.DataId = StandInFields.UInt(value);
            }

            return message;
        });

        public uint DataId { get; set; }

        public byte[] ToByteArray() => new StandInFields().Put(1, DataId).ToArray();
    }

    public sealed class HubRidingData
    {
        public static StandInParser<HubRidingData> Parser { get; } = new(data =>
        {
            var message = new HubRidingData();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.Power = StandInFields.UInt(value);
                else if (tag == 2) message.Cadence = StandInFields.UInt(value);
                else if (tag == 3) message.SpeedX100 = StandInFields.UInt(value);
                else if (tag == 4) message.HR = StandInFields.UInt(value);
            }

            return message;
        });

        public uint Power { get; set; }
        public uint Cadence { get; set; }
        public uint SpeedX100 { get; set; }
        public uint HR { get; set; }

        public byte[] ToByteArray() => new StandInFields().Put(1, Power).Put(2, Cadence).Put(3, SpeedX100).Put(4, HR).ToArray();
    }

    public sealed class DeviceInformationContent
    {
        public System.Collections.Generic.List<uint> ReplyData { get; } = new();

        public byte[] ToByteArray()
        {
            var fields = new StandInFields();
            foreach (var value in ReplyData)
            {
                fields.Put(1, BitConverter.GetBytes(value));
            }

            return fields.ToArray();
        }

        internal static DeviceInformationContent Read(byte[] data)
        {
            var message = new DeviceInformationContent();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.ReplyData.Add(StandInFields.UInt(value));
            }

            return message;
        }
    }

    public sealed class DeviceInformationSubContent
    {
        public DeviceInformationContent Content { get; set; }

        public byte[] ToByteArray() => new StandInFields().Put(1, Content?.ToByteArray()).ToArray();

        internal static DeviceInformationSubContent Read(byte[] data)
        {
            var message = new DeviceInformationSubContent();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.Content = DeviceInformationContent.Read(value);
            }

            return message;
        }
    }

    public sealed class DeviceInformation
    {
        public static StandInParser<DeviceInformation> Parser { get; } = new(data =>
        {
            var message = new DeviceInformation();
            foreach (var (tag, value) in StandInFields.Read(data))
            {
                if (tag == 1) message.InformationId = StandInFields.UInt(value);
                else if (tag == 2) message.SubContent = DeviceInformationSubContent.Read(value);
            }

            return message;
        });

        public uint InformationId { get; set; }
        public DeviceInformationSubContent SubContent { get; set; }

        public byte[] ToByteArray() => new StandInFields().Put(1, InformationId).Put(2, SubContent?.ToByteArray()).ToArray();
    }
}
