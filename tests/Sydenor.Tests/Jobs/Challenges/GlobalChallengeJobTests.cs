using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Challenges
{
    /// <summary>
    /// The global challenge: Anna reads its description and joins; Ben, who finished its first stage, gets the stage's
    /// reward when he starts the app, after his other start-up screens (the reverse trial, today's plan). Anna's next start
    /// shows the end of the stage she joined in, a stage tile its rewards (the stage's coins), the final stage's tile its page on the
    /// portal; the server's completion notification pops up over Ben's dashboard.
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
                Assert.Contains(lines.Skip(description), l => l.Contains("\"Join\""));
                var joined = lines.SkipWhile(l => !l.Contains("> click joinButton")).ToList();
                Assert.Contains(joined, l => l.Contains("\"Joined\""));
                Assert.Contains(joined, l => l.Contains("\"2351\""));
                Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/global-challenge/registration 204"));

                // Her next start, in the second stage with nothing ridden in it: the first stage's end is shown, once. Then, on a
                // screen tall enough for the page's stage lane, the first stage's tile opens its rewards.
                Environment.SetEnvironmentVariable("SYDENOR_SCREEN", "1920x3000");
                List<string> next;
                try
                {
                    next = anna.Run(TimeSpan.FromSeconds(150), "wait 6", "click CloseButton", "wait 3", "show", "click actionButton", "wait 2",
                        "click ChallengeButton", "wait 3", "click Item-0", "wait 4", "click TileContainerView", "wait 2", "show", "click closeButton", "wait 1",
                        "click TileContainerView#3", "wait 2", "click moreInfo", "wait 1", "quit");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SYDENOR_SCREEN", null);
                }
                var nextAll = string.Join(Environment.NewLine, next);
                var ended = next.FindIndex(l => l.EndsWith(" to go\""));
                Assert.True(ended >= 0, nextAll);
                Assert.Contains(next.Skip(ended), l => l.EndsWith("PLAYER screens: DashboardContentScreen"));
                var stage = next.FindIndex(l => l.EndsWith("PLAYER show GlobalChallengeStageRewardScreen"));
                Assert.True(stage >= 0 && next[stage + 2].EndsWith("\"1000 km\"") && next[stage + 3].EndsWith("\"+50\""), nextAll);
                Assert.Contains(next.Skip(stage), l => l.EndsWith("PLAYER screens: DashboardContentScreen > SimpleContentScreen"));
                // The final stage's "more on the website" opens its page on the portal, which the portal serves.
                var opened = next.Single(l => l.Contains("PLAYER opens URL ")).Split("PLAYER opens URL ")[1];
                Assert.Equal("http://127.0.0.1:5005/global-challenge/gc-stage-3.html", opened);
                using var portal = new HttpClient();
                Assert.Contains("Around the World: Stage 3", portal.GetStringAsync(opened).Result);
                Assert.True(servers.WaitForLine(l => l.EndsWith("sydenor-com GET /global-challenge/gc-stage-3.html 200"), TimeSpan.FromSeconds(10)));
            }

            using var ben = new PlayerRun();
            var benLines = ben.Run(TimeSpan.FromSeconds(150), send =>
            {
                foreach (var command in PlayerRun.LogIn("ben@example.com", "ben-rides-2").Concat(new[] { "wait 5", "click CloseButton", "wait 2",
                             "click closeTutorialButton", "wait 3", "click closeButton", "wait 2", "click CloseButton", "wait 3", "show", "wait 2", "click continueButton", "wait 2" }))
                    send(command);
                // The server tells of a challenge he completed: its notification's pop-up shows over the dashboard.
                Assert.True(ben.WaitForLine(l => l.EndsWith("PLAYER > click continueButton"), TimeSpan.FromSeconds(120)));
                using var client = new HttpClient();
                client.PostAsync("http://127.0.0.1:5012/control/EntityUpdate?user=rider-ben",
                    new StringContent("[{\"name\":\"notification-created\",\"firebaseUid\":\"rider-ben\",\"itemId\":\"n-10\"}]", Encoding.UTF8)).Result.EnsureSuccessStatusCode();
                foreach (var command in new[] { "wait 3", "show", "wait 2", "click continueButton", "wait 1",
                             "click ChallengeButton", "wait 3", "show", "click Item-0", "wait 4", "show", "quit" }) send(command);
            });

            var reward = benLines.FindIndex(l => l.Contains("PLAYER show GlobalChallengeCompletionScreen"));
            Assert.True(reward >= 0, string.Join(Environment.NewLine, benLines));
            Assert.Contains(benLines.Skip(reward), l => l.Contains("\"Stage 1 done!\""));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/global-challenge/rewards/claim 204"));
            var completed = benLines.FindIndex(l => l.EndsWith("PLAYER show CompletionOverlayScreen"));
            Assert.True(completed >= 0, string.Join(Environment.NewLine, benLines));
            Assert.Contains(benLines.Skip(completed), l => l.EndsWith("\"Challenge completed\""));
            Assert.Contains(benLines.Skip(completed), l => l.EndsWith("PLAYER screens: DashboardContentScreen"));
            // What he rode in the active (second) stage, 6 km, is the same on the Challenges tab's tile as on the challenge's page.
            var tab = benLines.SkipWhile(l => !l.EndsWith("PLAYER > click ChallengeButton")).ToList();
            var tile = tab.FindIndex(l => l.EndsWith("\" / 12 mi\""));
            var page = tab.FindIndex(l => l.EndsWith("\" / 12.43 mi\""));
            Assert.True(tile > 0 && tab[tile - 1].EndsWith("\"4\"") && page > tile && tab[page - 1].EndsWith("\"3.73 mi\""), string.Join(Environment.NewLine, benLines));
        }
    }
}
