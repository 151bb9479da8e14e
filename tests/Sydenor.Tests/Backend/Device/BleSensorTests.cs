/*
 * Runs the app's BLE code against the simulated radio of the device environment. Each test points
 * IoC at its own EventAggregator, so that discovery messages land in found, and builds an adapter
 * and an empty bike set. Tests find a device by scanning, then create and connect it and assign it
 * to the set. Every wait polls for up to 20 seconds. IoC.GetInstance and the SYDENOR_BLUETOOTH
 * variable are process-wide, so Dispose puts both back for the tests that follow.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Sample;
using Xunit;

namespace Sydenor.Tests.Backend.Device
{
    /// <summary>
    /// The app's BLE device code (adapter, scan, BleDevice, the standard services, the bike set and its
    /// resistance control) on the stand-in radio and its stand-in sensors.
    /// </summary>
    public class BleSensorTests : IDisposable, IHandle<DeviceDiscoveredMessage>
    {
        /// <summary>
        /// Holds the previous IoC resolver so that Dispose can restore it.
        /// </summary>
        private readonly Func<Type, string, object> ioc = IoC.GetInstance;
        private readonly EventAggregator messenger = new();
        /// <summary>
        /// Handle may run on a thread other than the test's, so discoveries go into a concurrent
        /// map keyed by device name, where a later discovery of the same name replaces the earlier
        /// one.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceInfo> found = new();
        private readonly BleDeviceAdapter adapter;
        private readonly BikeDeviceSet set;

        public BleSensorTests()
        {
            // Only IEventAggregator is answered; any other type resolves to null.
            IoC.GetInstance = (type, _) => type == typeof(IEventAggregator) ? messenger : null;
            messenger.Subscribe(this);
            adapter = new BleDeviceAdapter(DeviceEnvironment.GetInstance());
            set = new SampleSourceFactory(new VirtualGearManager(VirtualGearConfig.ZwiftVirtualGears, VirtualGearConfig.GearRationPrecision),
                new RemoteControlControllerFactory()).CreateEmptyBikeSet();
        }

        /// <summary>
        /// Keeps the latest DeviceInfo for each name, so a test can wait until a name appears.
        /// </summary>
        public void Handle(DeviceDiscoveredMessage message) => found[message.DeviceInfo.Name] = message.DeviceInfo;

        [Fact]
        public void A_scan_finds_the_sensors_with_what_their_services_measure()
        {
            Assert.Equal(DeviceAdapterState.On, adapter.State);
            Assert.True(adapter.StartScan());
            Wait(() => new[] { "Stand-in HRM", "Stand-in Power", "Stand-in Speed Cadence", "Stand-in Trainer" }.All(found.ContainsKey));

            Assert.Equal(DeviceSourceType.HeartRate, found["Stand-in HRM"].SupportedSourceTypes);
            Assert.Equal(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence, found["Stand-in Power"].SupportedSourceTypes);
            Assert.Equal(DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.CyclingCadence, found["Stand-in Speed Cadence"].SupportedSourceTypes);
            // HasFlag accepts a trainer that offers other source types besides these two.
            Assert.True(found["Stand-in Trainer"].SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable | DeviceSourceType.CyclingPower));
            Assert.NotNull(adapter.SignalStrength(found["Stand-in HRM"].Address));
        }

        [Fact]
        public void A_connected_trainer_follows_the_target_power_and_then_the_grade()
        {
            var trainer = Connect("Stand-in Trainer");
            set.SetSource(DeviceSourceType.CyclingControllable, trainer);
            // The trainer is also the power source, so Power() reads the power of the trainer
            // being controlled.
            set.SetSource(DeviceSourceType.CyclingPower, trainer);
            var control = set.ResistanceController;
            Assert.True(control.SupportTargetPowerMode && control.SupportTargetSlopeMode);

            Assert.True(control.SetTargetPower(320));
            // The power must settle within 10 W of the 320 W target.
            Wait(() => Math.Abs(Power() - 320) < 10);

            Assert.True(control.SetTargetSlope(new RiderPhysics(75, null), 0.0));
            // The slope steps from 0 to 0.06. The power must first fall below 200 W, then rise
            // more than 200 W above that flat value.
            Wait(() => Power() < 200);
            var flat = Power();
            Assert.True(control.SetTargetSlope(new RiderPhysics(75, null), 0.06));
            Wait(() => Power() > flat + 200);
            Assert.InRange(trainer.CurrentValue(SydenorAttribute.Cadence).Value, 80, 95);
        }

        [Fact]
        public void The_heart_rate_and_the_power_meter_cadence_arrive_as_samples()
        {
            var samples = new ConcurrentQueue<TrainingSample>();
            // Samples can arrive from device threads while the test reads them, hence the
            // concurrent queue.
            set.SampleChanged += (_, sample) => samples.Enqueue(sample);
            set.SetSource(DeviceSourceType.HeartRate, Connect("Stand-in HRM"));
            // The power meter is used only as the cadence source here.
            set.SetSource(DeviceSourceType.CyclingCadence, Connect("Stand-in Power"));

            Wait(() => samples.Count(s => s.Type == SydenorAttribute.HeartRate) >= 2 && samples.Any(s => s.Type == SydenorAttribute.Cadence));
            Assert.All(samples.Where(s => s.Type == SydenorAttribute.HeartRate), s => Assert.InRange(s.Value, 110, 140));
            Assert.All(samples.Where(s => s.Type == SydenorAttribute.Cadence), s => Assert.InRange(s.Value, 80, 95));
        }

        [Fact]
        public void With_bluetooth_switched_off_nothing_is_found_and_a_remembered_sensor_stays_disconnected()
        {
            // The adapter from the constructor is disposed first, and the variable is set before
            // the second adapter is built. Dispose clears it again, so later tests have Bluetooth
            // back.
            adapter.Dispose();
            Environment.SetEnvironmentVariable("SYDENOR_BLUETOOTH", "off");
            using var off = new BleDeviceAdapter(DeviceEnvironment.GetInstance());

            Assert.Equal(DeviceAdapterState.NotReady, off.State);
            Assert.False(off.StartScan());
            // Builds a device from a stored address and name without scanning, the way a sensor
            // remembered from an earlier session would be.
            var remembered = off.CreateDevice(new DeviceInfo.DeviceInfoBuilder("5A:00:00:00:00:01", ConnectionInterface.BLE)
                .WithName("Stand-in HRM").WithSourceTypes(DeviceSourceType.HeartRate).Build());
            Wait(() => remembered.ConnectionStatus == DeviceConnectionStatus.Disconnected);
            Assert.Empty(found);
        }

        [Fact]
        public void Indoor_bike_data_fields_are_placed_by_the_flags_and_short_frames_are_refused()
        {
            // More data clear (speed 25.00 km/h), cadence 90 rpm, total distance (3 bytes), power 250 W, heart rate 130
            var value = new IndoorBikeDataValue(new byte[] { 0x54, 0x02, 0xC4, 0x09, 0xB4, 0x00, 1, 2, 3, 0xFA, 0x00, 130 });
            Assert.Equal(25.0, value.Speed);
            Assert.Equal(90.0, value.Cadence);
            Assert.Equal(250, value.Power);
            Assert.Equal(130, value.HeartRate);
            // More data set: no speed, so the power comes first
            Assert.Null(new IndoorBikeDataValue(new byte[] { 0x41, 0x00, 0x2C, 0x01 }).Speed);
            Assert.Equal(300, new IndoorBikeDataValue(new byte[] { 0x41, 0x00, 0x2C, 0x01 }).Power);
            // These flags call for more fields than the six bytes hold, so the constructor refuses
            // the frame.
            Assert.Throws<ArgumentException>(() => new IndoorBikeDataValue(new byte[] { 0x44, 0x00, 0xC4, 0x09, 0xB4, 0x00 }));
        }

        /// <summary>
        /// Scans until the name is found, stops the scan, then creates the device and waits until
        /// it reports a connection.
        /// </summary>
        private BaseDevice Connect(string name)
        {
            Assert.True(adapter.StartScan());
            Wait(() => found.ContainsKey(name));
            adapter.StopScan();
            var device = adapter.CreateDevice(found[name]);
            Wait(() => device.IsConnected);
            return device;
        }

        /// <summary>
        /// Gives NaN when the set has no power value. Every comparison with NaN is false, so the
        /// waits above keep polling until a real value arrives.
        /// </summary>
        private double Power() => set.CurrentValue(SydenorAttribute.Power)?.Value ?? double.NaN;

        /// <summary>
        /// SpinUntil returns false after 20 seconds, which fails the test.
        /// </summary>
        private static void Wait(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20)));

        public void Dispose()
        {
            // The adapter may already have been disposed by the Bluetooth-off test; Dispose is
            // called on it either way.
            adapter.Dispose();
            Environment.SetEnvironmentVariable("SYDENOR_BLUETOOTH", null);
            IoC.GetInstance = ioc;
        }
    }
}
