using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Issue21
{
    /// <summary>
    /// The global challenge: Anna reads its description and joins; Ben, who finished its first stage, gets the stage's
    /// reward when he starts the app, after his other start-up screens (the reverse trial, today's plan).
    /// </summary>
    public class GlobalChallengeJobTests
    {
        [Fact]
        public void A_rider_reads_the_description_and_joins_and_a_finished_stage_brings_its_reward()
        {
            using var servers = AppServersProcess.Start();
            using (var anna = new PlayerRun())
            {
                var lines = anna.Run(TimeSpan.FromSeconds(180), EventDetailJobTests.LogIn.Concat(new[]
                {
                    "click ChallengeButton", "wait 3", "click Item-0", "wait 4", "click subtitleWidget", "wait 2", "show",
                    "key Escape", "wait 2", "click Item-0", "wait 4", "click joinButton", "wait 5", "show", "quit"
                }).ToArray());

                var all = string.Join(Environment.NewLine, lines);
                var description = lines.FindIndex(l => l.Contains("PLAYER show GlobalChallengeDescriptionScreen"));
                Assert.True(description >= 0, all);
                Assert.Contains(lines.Skip(description), l => l.Contains("\"GlobalChallengeHowItWorksStep1Title\""));
                var joined = lines.SkipWhile(l => !l.Contains("> click joinButton")).ToList();
                Assert.Contains(joined, l => l.Contains("\"JoinedTag\""));
                Assert.Contains(joined, l => l.Contains("\"2351\""));
                Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/global-challenge/registration 204"));
            }

            using var ben = new PlayerRun();
            var benLines = ben.Run(TimeSpan.FromSeconds(120), PlayerRun.LogIn("ben@example.com", "ben-rides-2")
                .Concat(new[] { "wait 5", "click CloseButton", "wait 2", "click closeTutorialButton", "wait 3", "click closeButton", "wait 2",
                    "click CloseButton", "wait 3", "show", "quit" }).ToArray());

            var reward = benLines.FindIndex(l => l.Contains("PLAYER show GlobalChallengeCompletionScreen"));
            Assert.True(reward >= 0, string.Join(Environment.NewLine, benLines));
            Assert.Contains(benLines.Skip(reward), l => l.Contains("\"GlobalChallengeRewardPopupTitleStage\""));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/global-challenge/rewards/claim 204"));
        }
    }
}
