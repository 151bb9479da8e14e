using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Devices
{
    /// <summary>
    /// The device jobs as a user runs them, from a typed login, with the stand-in sensors on the BLE radio stand-in: the
    /// startup's trainer-connection step, the paired devices screen and its scan screens, the status bar's devices item.
    /// </summary>
    public class DeviceJobTests
    {
        private static readonly string[] LogIn = PlayerRun.LogIn("anna@example.com", "anna-rides-1");

        // The manual connection from the startup's trainer-connection step, then the heart-rate scan (only the strap
        // passes its filter, so it is the first row).
        private static readonly string[] ToHeartRateScan =
            { "wait 4", "click ConnectManuallyButton", "click heartRateSourceView/ChangeButton", "wait 2" };

        private static string Dump(IEnumerable<string> lines) => string.Join(Environment.NewLine, lines);

        // The lines of the n-th show.
        private static List<string> Shown(List<string> lines, int n)
        {
            var start = lines.Select((l, i) => (l, i)).Where(p => p.l.EndsWith("PLAYER > show")).ElementAt(n).i;
            return lines.Skip(start + 1).TakeWhile(l => !l.Contains("PLAYER > ")).ToList();
        }

        [Fact]
        public void Sensors_are_found_paired_and_connected_again_on_the_next_start()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // All sensors shown, the trainer taken for heart rate (refused), the strap; then the trainer as the
            // controllable, which also feeds power and cadence.
            var first = player.Run(TimeSpan.FromSeconds(180), LogIn.Concat(ToHeartRateScan).Concat(new[]
            {
                "click DisplayAllButton", "click ScannedDeviceItemView[1]", "wait 2", "show", "click ScannedDeviceItemView[0]", "wait 2",
                "click continueButton", "click controllableSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]", "wait 2",
                "click continueButton", "wait 1", "show", "click titleView/CloseButton", "quit",
            }).ToArray());

            Assert.Contains(Shown(first, 0), l => l.EndsWith("\"This device can't be used as the Heart rate source.\""));
            var paired = Shown(first, 1);
            Assert.True(paired.Any(l => l.EndsWith("\"Stand-in HRM\"")) && paired.Any(l => l.EndsWith("\"BPM\"")) &&
                        paired.Count(l => l.EndsWith("\"Stand-in Trainer\"")) == 3 && paired.Any(l => l.EndsWith("\"W\"")), Dump(first));

            var second = player.Run(TimeSpan.FromSeconds(120), "wait 4", "click closeTutorialButton", "click Devices/Background", "wait 2", "show", "quit");

            var again = Shown(second, 0);
            Assert.True(again.Any(l => l.EndsWith("\"Stand-in HRM\"")) && again.Any(l => l.EndsWith("\"Stand-in Trainer\"")) &&
                        again.Count(l => l.EndsWith("\"Connected\"")) == 4, Dump(second));
        }

        [Fact]
        public void A_scan_with_bluetooth_switched_off_finds_nothing()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            Environment.SetEnvironmentVariable("SYDENOR_BLUETOOTH", "off");
            try
            {
                // The startup's connect buttons are off while both adapters are; the scan is reached from the status bar.
                var lines = player.Run(TimeSpan.FromSeconds(120), LogIn.Concat(new[]
                {
                    "wait 4", "click CloseButton", "wait 2", "click closeTutorialButton", "click Devices/Background", "wait 2",
                    "click heartRateSourceView/ChangeButton", "wait 2", "show", "quit",
                }).ToArray());

                var scan = Shown(lines, 0);
                Assert.True(scan.Any(l => l.EndsWith("\"ANT+ and Bluetooth are turned off. Turn them on to connect your devices.\"")) && !scan.Any(l => l.Contains("ScannedDeviceItemView")), Dump(lines));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYDENOR_BLUETOOTH", null);
            }
        }

        [Fact]
        public void A_ride_started_without_sensors_finds_them_first_and_stops_at_the_licence_check()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // The trainer-connection step and the tutorial closed, a route's Start with no sensor paired: the autoscan
            // connects the trainer and the strap, the devices screen shows them, and its save starts the ride again.
            var lines = player.Run(TimeSpan.FromSeconds(180), LogIn.Concat(new[]
            {
                "wait 4", "click CloseButton", "wait 2", "click closeTutorialButton", "wait 1", "click Item-1", "wait 2", "click Start",
                "wait 12", "show", "click saveAndCloseButton", "show", "quit",
            }).ToArray());

            var found = Shown(lines, 0);
            Assert.True(found.Any(l => l.Contains("show CyclingPairedDevicesScreenDesktop")) && found.Any(l => l.EndsWith("\"Stand-in HRM\"")) &&
                        found.Any(l => l.EndsWith("\"Stand-in Trainer\"")) && found.Any(l => l.EndsWith("\"RPM\"")), Dump(lines));
            Assert.Contains(lines, l => l.Contains("AutoscanController: Autoscan started from NewRide"));
            // The server stand-in's device limit refuses every device of an unpaid rider.
            Assert.Contains(Shown(lines, 1), l => l.EndsWith("\"Your subscription can't be used on this device.\""));
        }

        [Fact]
        public void The_tyre_size_is_offered_with_a_classic_trainer_only_and_calibration_not_at_all()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // The smart trainer, a classic trainer refused while it gives power; its power dropped, the speed sensor set up
            // as a classic trainer: brand, trainer, resistance level, tyre size.
            var lines = player.Run(TimeSpan.FromSeconds(240), LogIn.Concat(new[]
            {
                "wait 4", "click ConnectManuallyButton", "click controllableSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]",
                "wait 2", "show", "click continueButton", "click speedSourceView/ChangeButton", "show",
                "click powerSourceView/ChangeButton", "wait 1", "click DisconnectButton", "wait 1", "click speedSourceView/ChangeButton", "wait 2", "show",
                "click BrandView0", "click TrainerView1", "wait 1", "click LevelView1", "click FeatureView1", "click LevelView3", "click continueButton",
                "wait 2", "click ScannedDeviceItemView[0]", "wait 3", "show",
                // The tyre changed to 700 x 44C, its speed watched over the stand-in sensor's 35 s cycle.
                "click ChangeTrainerButton", "wait 1", "click BrandView0", "click TrainerView1", "wait 1", "click LevelView1", "click FeatureView1",
                "click LevelView12", "click continueButton",
            }).Concat(Enumerable.Repeat(new[] { "wait 2", "show" }, 15).SelectMany(c => c)).Concat(new[]
            {
                "click continueButton", "wait 1", "show", "quit",
            }).ToArray());

            var trainer = Shown(lines, 0);
            Assert.True(trainer.Any(l => l.EndsWith("\"Trainer control\"")) && !trainer.Any(l => l.Contains("CalibrationButton")), Dump(lines));
            // A classic trainer is refused while the trainer gives power.
            Assert.Contains(Shown(lines, 1), l => l.EndsWith("\"Your power source already gives your speed, so the speed sensor can't be changed.\""));
            // The classic trainers' list offers its brands.
            var brands = Shown(lines, 2);
            Assert.True(brands.Any(l => l.Contains("show SelectTrainerScreen")) && brands.Any(l => l.EndsWith("\"Alderwick\"")) &&
                        brands.Any(l => l.EndsWith("\"Brookfell\"")), Dump(lines));
            // The chosen trainer with its level and tyre size, and the power its curve gives at the sensor's speed
            // (5 v + 0.08 v², v in km/h, at level 2).
            var picked = Shown(lines, 3);
            var speed = picked.FindIndex(l => l.EndsWith("\"KM/H\""));
            Assert.True(picked.Any(l => l.EndsWith("\"Alderwick Mag Five (2)\"")) && picked.Any(l => l.EndsWith("\"700 x 23C\"")) &&
                        speed > 0 && picked[speed + 2].EndsWith("\"W\""), Dump(lines));
            double Value(string l) => double.Parse(l.Split('"')[1], System.Globalization.CultureInfo.InvariantCulture);
            var kmh = Value(picked[speed - 1]);
            Assert.InRange(Value(picked[speed + 1]), 5 * kmh + 0.08 * kmh * kmh - 10, 5 * kmh + 0.08 * kmh * kmh + 10);
            // The sensor turns the 700 x 23C wheel at 28-32 km/h; the 44C tyre's circumference gives up to 34 km/h, and the power
            // its curve gives at that speed.
            var wide = Enumerable.Range(4, 15).Select(n => Shown(lines, n)).Where(s => s.Any(l => l.EndsWith("\"700 x 44C\""))).ToList();
            (double kmh, double w) Reading(List<string> shown) { var i = shown.FindIndex(l => l.EndsWith("\"KM/H\"")); return (Value(shown[i - 1]), Value(shown[i + 1])); }
            var fastest = wide.Select(Reading).MaxBy(r => r.kmh);
            Assert.True(wide.Count == 15 && fastest.kmh > 33, Dump(lines));
            Assert.InRange(fastest.w, 5 * fastest.kmh + 0.08 * fastest.kmh * fastest.kmh - 10, 5 * fastest.kmh + 0.08 * fastest.kmh * fastest.kmh + 10);
            var paired = Shown(lines, 19);
            Assert.True(paired.Any(l => l.EndsWith("\"Alderwick Mag Five (2)\"")) && paired.Any(l => l.EndsWith("\"700 x 44C\"")), Dump(lines));
        }

        [Fact]
        public void A_click_remote_shifts_for_the_trainer_and_its_authentication_reaches_the_server()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            // The device adapters' debug switch shows the selected trainer's debug button.
            Directory.CreateDirectory(Path.Combine(player.Data, "persistent"));
            File.WriteAllText(Path.Combine(player.Data, "persistent", "sydenor_debug.ini"), "DebugDeviceAdapter = true\n");

            // A trainer with virtual shifting brings the shifting panel, whose scan finds the remote; with the remote the
            // trainer's debug screen shifts, on a 1 % grade.
            var lines = player.Run(TimeSpan.FromSeconds(180), LogIn.Concat(new[]
            {
                "wait 4", "click ConnectManuallyButton", "click controllableSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]",
                "wait 2", "click continueButton", "click shiftingSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]", "wait 3",
                "click continueButton", "wait 1", "show", "click controllableSourceView/ChangeButton", "wait 2", "click DebugButton",
                "click slopePlusButton", "wait 5", "show", "click gearPlusButton", "wait 5", "show", "quit",
            }).ToArray());

            var paired = Shown(lines, 0);
            var shifting = paired.FindIndex(l => l.EndsWith("\"Virtual shifting\""));
            Assert.True(shifting >= 0 && paired[shifting + 1].EndsWith("\"Stand-in Click\"") && paired[shifting + 2].EndsWith("\"Connected\""), Dump(lines));
            Assert.Contains(lines, l => l.Contains("Processing auth challenge for device type: ClickV1RemoteControl"));
            Assert.Contains(servers.Lines, l => l.Contains("POST /handshake/authenticate 404"));
            // One gear down reaches the trainer: its rider slows at the same cadence, so its power drops.
            int Power(List<string> shown) => int.Parse(shown.Select(l => Regex.Match(l, "show   \"(\\d+) W\"$")).First(m => m.Success).Groups[1].Value);
            var before = Shown(lines, 1);
            var after = Shown(lines, 2);
            Assert.True(before.Any(l => l.EndsWith("\"Gear index: 12 - ratio: 2.61\"")) && after.Any(l => l.EndsWith("\"Gear index: 11 - ratio: 2.4\"")) &&
                        Power(after) < Power(before) - 10, Dump(lines));
            Assert.DoesNotContain(lines, l => l.Contains("NotSupportedException"));
        }
    }
}
