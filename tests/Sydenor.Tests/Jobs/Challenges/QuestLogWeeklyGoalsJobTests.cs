using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Challenges
{
    /// <summary>
    /// Weekly goals from the user menu, a finished goal claimed; the quest log from its tile there, a finished quest claimed.
    /// </summary>
    public class QuestLogWeeklyGoalsJobTests
    {
        [Fact]
        public void A_rider_claims_a_weekly_goal_and_a_quest()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(180), EventDetailJobTests.LogIn.Concat(new[]
            {
                "key Escape", "wait 2", "click Weekly goalsButton", "wait 4", "show", "click ClaimButton", "wait 4", "show",
                "click TileContainerView", "wait 4", "show", "click ClaimButton", "wait 4", "show", "quit"
            }).ToArray());

            var all = string.Join(Environment.NewLine, lines);
            string[] Between(string from, string to) => lines.SkipWhile(l => !l.Contains(from)).TakeWhile(l => !l.Contains(to)).ToArray();
            // The weekly goals: the distance goal is finished and claimable, then collected.
            var goals = Between("> click Weekly goalsButton", "> click ClaimButton");
            Assert.True(goals.Any(l => l.Contains("\"Ride 50 km\"")), all);
            Assert.Contains(goals, l => l.Contains("\"Collect reward\""));
            Assert.Contains(Between("> click ClaimButton", "> click TileContainerView"), l => l.Contains("\"Reward collected\""));
            // The climb goal shows the metres reached of its target; the claimed goal counts among the week's completed ones.
            bool Pair(string[] shown, string first, string second) =>
                shown.Zip(shown.Skip(1)).Any(p => p.First.EndsWith($"\"{first}\"") && p.Second.EndsWith($"\"{second}\""));
            Assert.True(Pair(goals, "200", " / 500 m") && Pair(goals, "0", "/3"), all);
            Assert.True(Pair(Between("> click ClaimButton", "> click TileContainerView"), "1", "/3"), all);
            // The quest log: none of two collected, then the first quest collected.
            var log = Between("> click TileContainerView", "> click ClaimButton");
            Assert.Contains(log, l => l.Contains("\"First ride\""));
            Assert.Contains(log, l => l.Contains("\"Collect reward\""));
            var claimed = lines.SkipWhile(l => !l.Contains("> click TileContainerView")).Skip(1).SkipWhile(l => !l.Contains("> click ClaimButton")).ToList();
            Assert.Contains(claimed, l => l.Contains("\"Reward collected\""));
            Assert.Contains(claimed, l => l.EndsWith("\"1\""));

            var server = servers.Lines.ToList();
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/weekly-goals/wg-distance/claim 204"));
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/quests/quest-first-ride/claim 204"));
        }
    }
}
