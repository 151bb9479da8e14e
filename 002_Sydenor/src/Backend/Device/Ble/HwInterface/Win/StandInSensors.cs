// Stand-in sensors of the BLE radio stand-in (BleWinHwInterface), a device each, not rebuilt. Each serves one standard
// service in the byte layout of its Bluetooth specification, with values that move over time: a heart rate strap
// (Heart Rate), a power meter with crank revolutions (Cycling Power), a speed and cadence sensor on a 700 x 23C wheel
// (Cycling Speed and Cadence) and a smart trainer (Fitness Machine). The trainer answers its control point as the
// standard says: control must be requested first (else "control not permitted"); then target power (the power eases
// to the target), indoor bike simulation (the power follows the grade at the rider's 25 km/h), start or resume and
// stop or pause (answered; the stand-in rider keeps pedalling), and reset, which gives control up. The trainer also
// speaks the Zwift protocol beside the standard one, and a Zwift Click remote (v1, in the clear) stands beside it: both
// answer the protocol's plain handshake ("RideOn" written to Rx, "RideOn" back on Tx); the remote then asks for the app's
// authentication once (the manufacturer-specific message FF, type 0003, with a random challenge) and sends no buttons.
// The program holds no layout for the protocol's messages, so the trainer reads and writes them in the stand-ins' own
// (stubs/DeviceProtocols/ZwiftHub.cs): past the handshake it takes hub commands (gear ratio, rider and bike weight,
// grade, target power) and answers the gear request with its gear, and it sends its riding data (power, cadence,
// speed; no heart rate) each second. With a gear the rider turns a 700 x 23C wheel at it at a steady 88 rpm, so in a
// simulation the gear sets the speed and so the power.
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Zwift;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    internal abstract class StandInSensor
    {
        protected StandInSensor(string address, string name, params (Guid Id, Guid[] Characteristics)[] services)
        {
            Peripheral = new BlePeripheralInfo(address, name);
            Services = services;
        }

        public BlePeripheralInfo Peripheral { get; }
        public IReadOnlyList<(Guid Id, Guid[] Characteristics)> Services { get; }
        public IEnumerable<Guid> Characteristics => Services.SelectMany(s => s.Characteristics);

        /// <summary>
        /// The manufacturer data it advertises, if any.
        /// </summary>
        public virtual byte[] ManufacturerData => null;

        public static List<StandInSensor> Create() => new() { new HeartRateStrap(), new PowerMeter(), new SpeedCadenceSensor(), new Trainer(), new ClickRemote() };

        /// <summary>
        /// The characteristic's value; null when it cannot be read.
        /// </summary>
        public virtual byte[] Read(Guid characteristic) => null;

        /// <summary>
        /// The notifications that answer a write (none when there is no answer); null when the characteristic takes no writes.
        /// </summary>
        public virtual (Guid Characteristic, byte[] Value)[] Write(Guid characteristic, byte[] data) => null;

        /// <summary>
        /// The notifications of this second, at the given time since the radio started.
        /// </summary>
        public abstract IEnumerable<(Guid Characteristic, byte[] Value)> Tick(double seconds);

        protected static double Wave(double seconds, double period) => Math.Sin(2 * Math.PI * seconds / period);

        protected static byte[] UInt16(double value) => BitConverter.GetBytes((ushort)Math.Round(value));

        protected static readonly (Guid, Guid[]) ZwiftService =
            (BleApi.Services.ZwiftV1, new[] { BleApi.Characteristics.ZwiftAsync, BleApi.Characteristics.ZwiftRx, BleApi.Characteristics.ZwiftTx });

        /// <summary>
        /// The Zwift protocol's answer to a write to Rx: the handshake's "RideOn" echoed on Tx; other writes are taken silently.
        /// </summary>
        protected static (Guid, byte[])[] ZwiftAnswer(Guid characteristic, byte[] data) =>
            characteristic != BleApi.Characteristics.ZwiftRx ? null
            : data.SequenceEqual(ZwiftConstants.RideOnMessageData) ? new[] { (BleApi.Characteristics.ZwiftTx, ZwiftConstants.RideOnMessageData) }
            : Array.Empty<(Guid, byte[])>();

        protected static byte[] Concat(params byte[][] parts)
        {
            var bytes = new List<byte>();
            foreach (var part in parts)
            {
                bytes.AddRange(part);
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// A cumulative revolution count and the time of its last revolution, in 1/1024 s.
        /// </summary>
        protected class Revolutions
        {
            private double total;
            private double lastSeconds;

            public uint Count => (uint)total;
            public ushort LastEventTime { get; private set; }

            public void Advance(double seconds, double perSecond)
            {
                total += perSecond * (seconds - lastSeconds);
                lastSeconds = seconds;
                LastEventTime = (ushort)((long)((seconds - (total - Math.Floor(total)) / perSecond) * 1024) & 0xFFFF);
            }
        }
    }

    internal class HeartRateStrap() : StandInSensor("5A:00:00:00:00:01", "Stand-in HRM", (BleApi.Services.HeartRate,
        new[] { BleApi.Characteristics.HrMeasurement, BleApi.Characteristics.BodySensorLocation }))
    {
        public override byte[] Read(Guid characteristic) =>
            characteristic == BleApi.Characteristics.BodySensorLocation ? new byte[] { 0x01 } : null;

        public override IEnumerable<(Guid, byte[])> Tick(double seconds)
        {
            // Flags 0: the heart rate in one byte.
            yield return (BleApi.Characteristics.HrMeasurement, new byte[] { 0x00, (byte)Math.Round(125 + 10 * Wave(seconds, 45)) });
        }
    }

    internal class PowerMeter() : StandInSensor("5A:00:00:00:00:02", "Stand-in Power", (BleApi.Services.CyclingPower,
        new[] { BleApi.Characteristics.CyclingPowerMeasurement, BleApi.Characteristics.CyclingPowerFeature, BleApi.Characteristics.SensorLocation }))
    {
        private readonly Revolutions crank = new();

        public override byte[] Read(Guid characteristic) =>
            characteristic == BleApi.Characteristics.CyclingPowerFeature ? new byte[] { 0x08, 0x00, 0x00, 0x00 } // crank revolutions
            : characteristic == BleApi.Characteristics.SensorLocation ? new byte[] { 0x05 } // left crank
            : null;

        public override IEnumerable<(Guid, byte[])> Tick(double seconds)
        {
            crank.Advance(seconds, (88 + 4 * Wave(seconds, 40)) / 60);
            // Flags 0x0020: crank revolution data present.
            yield return (BleApi.Characteristics.CyclingPowerMeasurement, Concat(new byte[] { 0x20, 0x00 },
                BitConverter.GetBytes((short)Math.Round(200 + 25 * Wave(seconds, 30))), UInt16(crank.Count & 0xFFFF), UInt16(crank.LastEventTime)));
        }
    }

    internal class SpeedCadenceSensor() : StandInSensor("5A:00:00:00:00:03", "Stand-in Speed Cadence", (BleApi.Services.Csc,
        new[] { BleApi.Characteristics.CscMeasurement, BleApi.Characteristics.CscFeature }))
    {
        private const double WheelCircumference = 2.096;
        private readonly Revolutions wheel = new();
        private readonly Revolutions crank = new();

        public override byte[] Read(Guid characteristic) =>
            characteristic == BleApi.Characteristics.CscFeature ? new byte[] { 0x03, 0x00 } : null; // wheel and crank revolutions

        public override IEnumerable<(Guid, byte[])> Tick(double seconds)
        {
            wheel.Advance(seconds, (30 + 2 * Wave(seconds, 35)) / 3.6 / WheelCircumference);
            crank.Advance(seconds, (85 + 3 * Wave(seconds, 50)) / 60);
            // Flags 0x03: wheel and crank revolution data present.
            yield return (BleApi.Characteristics.CscMeasurement, Concat(new byte[] { 0x03 }, BitConverter.GetBytes(wheel.Count),
                UInt16(wheel.LastEventTime), UInt16(crank.Count & 0xFFFF), UInt16(crank.LastEventTime)));
        }
    }

    internal class Trainer() : StandInSensor("5A:00:00:00:00:04", "Stand-in Trainer", (BleApi.Services.FitnessMachine,
        new[] { BleApi.Characteristics.FitnessMachineFeature, BleApi.Characteristics.IndoorBikeData, BleApi.Characteristics.FitnessMachineControlPoint }), ZwiftService)
    {
        private const double RiderSpeed = 25 / 3.6;
        private const double RiderCadence = 88;
        private const double WheelCircumference = 2.096;

        private bool controlled;
        private bool zwiftStarted;
        private double? targetPower;
        private (double Grade, double Crr, double Cw, double Wind)? simulation;
        private double? gearRatio;
        private double systemMass = 85;
        private double power = 150;

        // Features: cadence and power measured; targets: power and indoor bike simulation.
        public override byte[] Read(Guid characteristic) =>
            characteristic == BleApi.Characteristics.FitnessMachineFeature ? new byte[] { 0x02, 0x40, 0x00, 0x00, 0x08, 0x20, 0x00, 0x00 } : null;

        /// <summary>
        /// A control point request is answered 0x80, its op code and the result: 1 success, 2 op
        /// code not supported, 3 invalid parameter, 5 control not permitted.
        /// </summary>
        public override (Guid, byte[])[] Write(Guid characteristic, byte[] data)
        {
            if (characteristic != BleApi.Characteristics.FitnessMachineControlPoint)
            {
                return ZwiftWrite(characteristic, data);
            }

            var op = data is { Length: > 0 } ? data[0] : (byte)0xFF;
            return new[] { (characteristic, new byte[] { 0x80, op, Request(op, data) }) };
        }

        private byte Request(byte op, byte[] data)
        {
            if (op == 0x00)
            {
                controlled = true;
                return 1;
            }

            if (!controlled && op is 0x01 or 0x05 or 0x07 or 0x08 or 0x11)
            {
                return 5;
            }

            switch (op)
            {
                case 0x01:
                    controlled = false;
                    targetPower = null;
                    simulation = null;
                    return 1;
                case 0x05 when data.Length == 3:
                    targetPower = BitConverter.ToInt16(data, 1);
                    simulation = null;
                    return 1;
                case 0x07 when data.Length == 1:
                case 0x08 when data.Length == 2 && data[1] is 1 or 2:
                    return 1;
                case 0x11 when data.Length == 7:
                    simulation = (BitConverter.ToInt16(data, 3) / 100.0, data[5] / 10000.0, data[6] / 100.0, BitConverter.ToInt16(data, 1) / 1000.0);
                    targetPower = null;
                    return 1;
                case 0x05 or 0x07 or 0x08 or 0x11:
                    return 3;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// The Zwift protocol's writes to Rx: the handshake, then a hub command (04 and the command) or the gear request
        /// (00 and the request), which is answered on Tx (3C and the gear) once the trainer has a gear.
        /// </summary>
        private (Guid, byte[])[] ZwiftWrite(Guid characteristic, byte[] data)
        {
            var answer = ZwiftAnswer(characteristic, data);
            if (answer is not { Length: 0 } || data.Length < 2)
            {
                zwiftStarted |= answer is { Length: > 0 };
                return answer;
            }

            var message = data.Skip(1).ToArray();
            if (data[0] == 0x04)
            {
                var command = HubCommand.Parser.ParseFrom(message);
                if (command.Physical is { } physical)
                {
                    gearRatio = physical.GearRatioX10000 > 0 ? physical.GearRatioX10000 / 10000.0 : gearRatio;
                    systemMass = physical.RiderWeightx100 + physical.BikeWeightx100 > 0 ? (physical.RiderWeightx100 + physical.BikeWeightx100) / 100.0 : systemMass;
                }

                if (command.Simulation is { } sim)
                {
                    simulation = (sim.InclineX100 / 100.0, sim.Crr / 100000.0, sim.CWa / 10000.0, sim.Wind / 100.0);
                    targetPower = null;
                }

                if (command.PowerTarget > 0)
                {
                    targetPower = command.PowerTarget;
                    simulation = null;
                }
            }
            else if (data[0] == 0x00 && HubRequest.Parser.ParseFrom(message).DataId == 0x208 && gearRatio is { } ratio)
            {
                var gear = new Zwift.ProtoBuffer.DeviceInformation { InformationId = 0x208, SubContent = new() { Content = new() } };
                gear.SubContent.Content.ReplyData.Add((uint)Math.Round(ratio * 10000));
                return new[] { (BleApi.Characteristics.ZwiftTx, Concat(new byte[] { 0x3C }, gear.ToByteArray())) };
            }

            return answer;
        }

        public override IEnumerable<(Guid, byte[])> Tick(double seconds)
        {
            // With a gear the rider's steady cadence sets the speed; without one they ride at 25 km/h.
            var speed = gearRatio is { } ratio ? RiderCadence / 60 * ratio * WheelCircumference : RiderSpeed;
            // Before any target the rider rides at their own effort; the trainer's power then moves
            // most of the way to what it is asked for each second.
            var wanted = targetPower ?? (simulation is { } sim
                ? Math.Max(0, speed * (systemMass * 9.81 * (sim.Grade / 100 + sim.Crr) + sim.Cw * Math.Pow(speed + sim.Wind, 2)))
                : 150 + 20 * Wave(seconds, 30));
            power += (wanted - power) * 0.6;
            var speedKmh = gearRatio != null ? speed * 3.6 : RiderSpeed * 3.6 + Wave(seconds, 20);
            var cadence = RiderCadence + 3 * Wave(seconds, 40);
            // Flags 0x0044: speed (always, bit 0 clear), cadence and power present.
            yield return (BleApi.Characteristics.IndoorBikeData, Concat(new byte[] { 0x44, 0x00 }, UInt16(speedKmh * 100),
                UInt16(cadence * 2), BitConverter.GetBytes((short)Math.Round(power))));
            if (zwiftStarted)
            {
                var data = new HubRidingData { Power = (uint)Math.Round(power), Cadence = (uint)Math.Round(cadence), SpeedX100 = (uint)Math.Round(speedKmh * 100) };
                yield return (BleApi.Characteristics.ZwiftAsync, Concat(new[] { (byte)ZwiftBarAsyncAddressCharacteristicValues.Trainer }, data.ToByteArray()));
            }
        }
    }

    internal class ClickRemote() : StandInSensor("5A:00:00:00:00:05", "Stand-in Click", ZwiftService)
    {
        private readonly Random random = new();
        private bool handshakeDone;

        // Zwift's company id (little-endian), then the Click v1's type byte.
        public override byte[] ManufacturerData =>
            Concat(BitConverter.GetBytes(ZwiftConstants.AdvertisingManufacturerId), new[] { ZwiftConstants.ClickV1AdvertisingId });

        public override (Guid, byte[])[] Write(Guid characteristic, byte[] data)
        {
            var answer = ZwiftAnswer(characteristic, data);
            handshakeDone |= answer is { Length: > 0 };
            return answer;
        }

        public override IEnumerable<(Guid, byte[])> Tick(double seconds)
        {
            if (!handshakeDone)
            {
                yield break;
            }

            // Once after each handshake: the authentication challenge, 16 bytes of its own.
            handshakeDone = false;
            var challenge = new byte[16];
            random.NextBytes(challenge);
            yield return (BleApi.Characteristics.ZwiftAsync, Concat(new[] { ZwiftConstants.ManufactureSpecificMessage },
                BitConverter.GetBytes(ZwiftConstants.ManufactureSpecificAuthenticationChallengeMessage), challenge));
        }
    }
}
