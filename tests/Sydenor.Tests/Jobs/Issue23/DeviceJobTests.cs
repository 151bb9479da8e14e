using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Issue23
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

            Assert.Contains(Shown(first, 0), l => l.EndsWith("\"deviceAsSourceFailMessage\""));
            var paired = Shown(first, 1);
            Assert.True(paired.Any(l => l.EndsWith("\"Stand-in HRM\"")) && paired.Any(l => l.EndsWith("\"BPM\"")) &&
                        paired.Count(l => l.EndsWith("\"Stand-in Trainer\"")) == 3 && paired.Any(l => l.EndsWith("\"W\"")), Dump(first));

            var second = player.Run(TimeSpan.FromSeconds(120), "wait 4", "click closeTutorialButton", "click Devices/Background", "wait 2", "show", "quit");

            var again = Shown(second, 0);
            Assert.True(again.Any(l => l.EndsWith("\"Stand-in HRM\"")) && again.Any(l => l.EndsWith("\"Stand-in Trainer\"")) &&
                        again.Count(l => l.EndsWith("\"devicesConnected\"")) == 4, Dump(second));
        }

        [Fact]
        public void A_scan_with_bluetooth_switched_off_finds_nothing()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();
            Environment.SetEnvironmentVariable("SYDENOR_BLUETOOTH", "off");
            try
            {
                var lines = player.Run(TimeSpan.FromSeconds(120), LogIn.Concat(ToHeartRateScan).Concat(new[] { "show", "quit" }).ToArray());

                var scan = Shown(lines, 0);
                Assert.True(scan.Any(l => l.EndsWith("\"adapterAntBleTurnedOffError\"")) && !scan.Any(l => l.Contains("ScannedDeviceItemView")), Dump(lines));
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
            Assert.Contains(Shown(lines, 1), l => l.EndsWith("\"subscriptionLimitedAccessDeviceNotAllowedMessage\""));
        }

        [Fact]
        public void The_tyre_size_is_offered_with_a_classic_trainer_only_and_calibration_not_at_all()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(180), LogIn.Concat(new[]
            {
                "wait 4", "click ConnectManuallyButton", "click speedSourceView/ChangeButton", "wait 2", "show", "click titleView/CloseButton",
                "click controllableSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]", "wait 2", "show", "click continueButton",
                "click speedSourceView/ChangeButton", "show", "quit",
            }).ToArray());

            // The classic trainers' list (brand, trainer, then resistance and wheel size) has no trainer to offer.
            var classic = Shown(lines, 0);
            Assert.True(classic.Any(l => l.Contains("show SelectTrainerScreen")) && !classic.Any(l => l.Contains("BrandView")), Dump(lines));
            var trainer = Shown(lines, 1);
            Assert.True(trainer.Any(l => l.EndsWith("\"devicesControllableSourceLabel\"")) && !trainer.Any(l => l.Contains("CalibrationButton")), Dump(lines));
            // A classic trainer is refused while the trainer gives power.
            Assert.Contains(Shown(lines, 2), l => l.EndsWith("\"deviceChangeSpeedDeviceFailPowerDeviceConnectedMessage\""));
        }

        [Fact]
        public void A_click_remote_shifts_for_the_trainer_and_its_authentication_reaches_the_server()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            // A trainer with virtual shifting brings the shifting panel, whose scan finds the remote.
            var lines = player.Run(TimeSpan.FromSeconds(180), LogIn.Concat(new[]
            {
                "wait 4", "click ConnectManuallyButton", "click controllableSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]",
                "wait 2", "click continueButton", "click shiftingSourceView/ChangeButton", "wait 2", "click ScannedDeviceItemView[0]", "wait 3",
                "click continueButton", "wait 1", "show", "quit",
            }).ToArray());

            var paired = Shown(lines, 0);
            var shifting = paired.FindIndex(l => l.EndsWith("\"VirtualShiftingLabel\""));
            Assert.True(shifting >= 0 && paired[shifting + 1].EndsWith("\"Stand-in Click\"") && paired[shifting + 2].EndsWith("\"devicesConnected\""), Dump(lines));
            Assert.Contains(lines, l => l.Contains("Processing auth challenge for device type: ClickV1RemoteControl"));
            Assert.Contains(servers.Lines, l => l.Contains("POST /handshake/authenticate 404"));
        }
    }
}
