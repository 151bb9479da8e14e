using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Challenges
{
    /// <summary>
    /// The career from the status bar's level: the level that the rider's experience reaches, the lifetime experience and
    /// the timeline; the career is fetched once, not on every refresh cycle.
    /// </summary>
    public class CareerJobTests
    {
        [Fact]
        public void A_rider_opens_the_career_with_the_level_of_her_experience()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(180), EventDetailJobTests.LogIn.Concat(new[]
            {
                "key Escape", "wait 2", "click AchievementsButton", "wait 3", "click LevelProgressView", "wait 6", "show", "quit"
            }).ToArray());

            var career = lines.SkipWhile(l => !l.Contains("PLAYER show CareerDetailScreenDesktop")).ToList();
            Assert.True(career.Count > 0, string.Join(Environment.NewLine, lines));
            // 1150 experience reaches Rookie II (from 500), the second level.
            Assert.Contains(career, l => l.Contains("\"ROOKIE\""));
            Assert.Contains(career, l => l.EndsWith("\"2\""));
            Assert.Contains(career, l => l.Contains("\"1,150\""));
            Assert.Contains(career, l => l.Contains("[click] CareerTimelineMainLevelView"));
            var server = servers.Lines.ToList();
            Assert.Single(server, l => l.EndsWith("bff GET /arapp-bff/career/levels 200"));
            Assert.Single(server, l => l.EndsWith("bff GET /arapp-bff/career/user-status 200"));
        }
    }
}
