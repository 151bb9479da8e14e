/*
 * Walks one logged-in rider through the profile screen, checking the statistics, a refused and an
 * accepted weight entry, and the trophies screen. The command list goes to Riders.AnnaOnDashboard,
 * which returns the run's log; each assertion then slices that log between command echoes, so
 * every text is tied to the step that produced it.
 */
using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.User
{
    public class ProfileJobTests
    {
        [Fact]
        public void Anna_reads_her_statistics_and_records_is_refused_a_weight_of_500_kg_saves_64_kg_and_opens_her_trophies()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = Riders.AnnaOnDashboard(player, new[]
            {
                "click MenuButton", "click ProfileButton", "wait 3", "show",
                "click WeightItem", "type EditField 500", "click SaveButton", "show",
                "type WeightItem/EditField 64", "click WeightItem/SaveButton", "wait 1", "show",
                "click ShowMoreButton", "wait 2", "show", "quit"
            });

            // Lines from the profile click up to the first weight click: only the first dump.
            var profile = lines.SkipWhile(l => !l.EndsWith("PLAYER > click ProfileButton")).TakeWhile(l => !l.EndsWith("PLAYER > click WeightItem")).ToList();
            Assert.Contains(profile, l => l.EndsWith("PLAYER show   \"112.40 km\""));
            Assert.Contains(profile, l => l.EndsWith("PLAYER show     \"4812 km\""));
            // Her trophies are on the profile too, not its empty box.
            Assert.DoesNotContain(profile, l => l.EndsWith("\"No trophies yet\""));
            // From the first SaveButton click up to the second typed weight, so only the refused
            // entry's dump.
            var refused = lines.SkipWhile(l => !l.EndsWith("PLAYER > click SaveButton")).TakeWhile(l => !l.Contains("PLAYER > type WeightItem/EditField")).ToList();
            Assert.Contains(refused, l => l.EndsWith("PLAYER show     \"Enter a weight between 30 and 250.\""));
            Assert.Contains(lines.SkipWhile(l => !l.EndsWith("PLAYER > click WeightItem/SaveButton")), l => l.EndsWith("PLAYER show     \"64 kg\""));
            // Single: the 500 kg entry must never reach the server; only the 64 kg save sends a
            // PATCH.
            Assert.Single(servers.Lines, l => l.EndsWith("bff PATCH /arapp-bff/user/profile 200"));
            Assert.Contains(lines, l => l.Contains("PLAYER screens: ") && l.EndsWith("ProfileScreenDesktop > TrophiesScreen"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show     \"Harbour Wall Sprint\""));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show     \"Pine Ridge\""));
        }
    }
}
