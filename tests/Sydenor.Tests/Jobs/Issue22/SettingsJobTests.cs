using System;
using System.IO;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Issue22
{
    public class SettingsJobTests
    {
        [Fact]
        public void Anna_turns_sounds_off_scales_the_menus_up_lowers_the_reality_level_and_the_video_quality_and_finds_them_so_at_the_next_start()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var first = player.Run(TimeSpan.FromSeconds(300), Riders.AnnaOnDashboard().Concat(new[]
            {
                "click MenuButton", "click MoreMenuSettingsLabelButton", "wait 2",
                "click SoundsToggle", "click MenuScaleButton", "wait 1", "click list/#4", "wait 1",
                // The reality level is at its top already: one more step up leaves it there.
                "click Ride", "wait 1", "click RealityLevel/PlusButton", "wait 1", "show", "click RealityLevel/MinusButton", "wait 1",
                "click Graphics", "wait 1", "click VideoQualityButton", "wait 1", "click list/#1", "wait 1", "quit"
            }).ToArray());
            // The next start logs her in by itself.
            var lines = player.Run(TimeSpan.FromSeconds(300), "wait 4", "click CloseButton", "wait 1", "click MenuButton",
                "click MoreMenuSettingsLabelButton", "wait 2", "show", "click Ride", "wait 1", "show", "click Graphics", "wait 1", "show", "quit");

            Assert.Contains(first, l => l.EndsWith("PLAYER show   \"100%\""));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   [click] MenuScaleButton \"SETTINGSDESIGN3UISCALEL\""));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   \"75%\""));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show   [click] VideoQualityButton \"540\""));
            Assert.Contains("\"SoundsEnabled\":false", File.ReadAllText(Path.Combine(player.Data, "persistent", "data", "settings.json")));
        }
    }
}
