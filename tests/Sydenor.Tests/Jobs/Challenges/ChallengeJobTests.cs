using System;
using System.Linq;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Jobs.Challenges
{
    /// <summary>
    /// The long-term challenge offered at a stage route's Start and joined on its page; on the Challenges tab a monthly
    /// challenge joined and left (a first Leave cancelled), the trial challenge's tasks, and a ride toward a route challenge,
    /// up to the device licence.
    /// </summary>
    public class ChallengeJobTests
    {
        [Fact]
        public void A_rider_joins_the_long_term_challenge_from_a_stage_joins_and_leaves_a_challenge_sees_the_trial_tasks_and_rides_toward_one()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = player.Run(TimeSpan.FromSeconds(240), EventDetailJobTests.LogIn.Concat(new[]
            {
                "click Item-0", "wait 3", "click Start", "wait 2", "show", "click JoinButton", "wait 4", "click joinButton", "wait 4", "show",
                "click subtitleWidget", "wait 1", "show", "click CloseButton", "wait 1", "click menuback_0", "wait 1", "click BackButton", "wait 2",
                "click ChallengeButton", "wait 3", "click Item-3", "wait 3", "click JoinButton", "wait 4", "show",
                "click LeaveButton", "wait 1", "click STAY", "wait 1",
                "click LeaveButton", "wait 1", "click LEAVE THE CHALLENGE", "wait 4", "show", "click BackButton", "wait 2",
                "click Item-2", "wait 4", "show", "click menuback_0", "wait 2",
                "click Item-4", "wait 3", "click JoinButton", "wait 4", "click RideNextButton", "wait 12", "click saveAndCloseButton", "wait 3", "quit"
            }).ToArray());

            var all = string.Join(Environment.NewLine, lines);
            string[] Between(string from, string to) => lines.SkipWhile(l => !l.Contains(from)).TakeWhile(l => !l.Contains(to)).ToArray();
            // The Lakeside Loop is a stage of the long-term challenge: its Start offers the challenge, whose page joins it.
            var offer = Between("> click Start", "> click JoinButton");
            Assert.True(offer.Any(l => l.Contains("\"This route is part of a challenge\"")), all);
            Assert.Contains(offer, l => l.Contains("\"YEAR IN THE ALPS\""));
            var longTerm = Between("> click joinButton", "> click menuback_0");
            Assert.Contains(longTerm, l => l.Contains("\"Joined\""));
            Assert.Contains(longTerm, l => l.Contains("\"831\""));
            // Its header's description opens the explanation screen, which closes back to the page.
            var explanation = Between("> click subtitleWidget", "> click menuback_0");
            Assert.Contains(explanation, l => l.EndsWith("PLAYER show LongTermChallengeExplanationScreen"));
            Assert.Contains(explanation, l => l.Contains("\"Twelve monthly stages across the Alps; a new one opens every month.\""));
            Assert.Contains(explanation, l => l.EndsWith("PLAYER screens: DashboardContentScreen > DetailContentScreen > SimpleContentScreen"));
            // Joined: the tag and one more rider; left: the count back and the join button again.
            var joined = Between("> click Item-3", "> click LeaveButton");
            Assert.Contains(joined, l => l.Contains("\"JOINED\""));
            Assert.Contains(joined, l => l.Contains("\"49\""));
            var left = Between("> click LEAVE THE CHALLENGE", "> click BackButton");
            Assert.Contains(left, l => l.Contains("\"48\""));
            Assert.Contains(left, l => l.Contains("[click] JoinButton"));
            var trial = lines.SkipWhile(l => !l.Contains("> click LEAVE THE CHALLENGE")).SkipWhile(l => !l.Contains("> click Item-2"))
                .TakeWhile(l => !l.Contains("> click Item-4")).ToList();
            Assert.Contains(trial, l => l.Contains("\"Ride any route for 20 minutes.\""));
            // Each task tile reads its own kind: the second task (the ghost race on the Harbour Sprint) a time trial, the third a workout.
            int Tile(string title, string text) => trial.Zip(trial.Skip(1)).ToList().FindIndex(p => p.First.EndsWith($"\"{title}\"") && p.Second.EndsWith($"\"{text}\""));
            var ghosts = Tile("Start a ride", "Race two ghosts on the Harbour Sprint.");
            Assert.True(ghosts > 0 && ghosts < Tile("Workout", "Finish your first structured workout."), all);
            Assert.Contains(trial, l => l.Contains("[click] rideNextButton"));
            // Riding toward the route challenge starts a training, which first looks for the sensors, then stops at the
            // device licence, which the stand-in refuses the unpaid rider.
            var ride = lines.SkipWhile(l => !l.Contains("> click RideNextButton")).ToList();
            Assert.Contains(ride, l => l.Contains("PLAYER screens: DashboardContentScreen > DetailContentScreen > AutoscanScreen"));
            Assert.Contains(ride, l => l.Contains("Error during training enter [Err: \"SubscriptionDeviceNotAllowed\"]"));

            var server = servers.Lines.ToList();
            Assert.True(server.Any(l => l.EndsWith("bff POST /arapp-bff/challenges/ch-200km/registration 204")), all);
            // The first Leave is cancelled in its dialog: one leave only.
            Assert.Single(server, l => l.EndsWith("bff DELETE /arapp-bff/challenges/ch-200km/registration 204"));
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/challenges/ltc-alps/registration 204"));
            Assert.Contains(server, l => l.EndsWith("bff POST /arapp-bff/challenges/ch-loops/registration 204"));
        }
    

        [Fact]
        public void A_long_term_challenge_tile_with_a_stage_without_unlock_date_shows_no_stages()
        {
            InProcessApp.Run(() =>
            {
                UnityEngine.Player.Init(AppServersProcess.NewAppDataFolder());
                var progress = global::PeldaRia.UI.UIRect.Create<Sydenor.UI.LongTermChallenge.Tiles.Widgets.LongTermChallengeProgressView>();
                Sydenor.Backend.LongTermChallenge.Model.LongTermChallengeStageData Stage(int? day) =>
                    new() { Id = $"stage-{day}", UnlockDate = day == null ? null : new DateTime(2026, 1, 1).AddDays(day.Value) };
                int Images() => progress.GetComponentsInChildren<Sydenor.UI.Common.UICachedImageView>(true).Length;
                var bar = Images();

                // A first or a middle stage without a date leaves the bar without stage markers, with no exception.
                progress.SetStages(new() { Stage(null), Stage(5), Stage(10) });
                progress.SetStages(new() { Stage(0), Stage(null), Stage(10) });
                Assert.Equal(bar, Images());
                progress.SetStages(new() { Stage(0), Stage(5), Stage(10) });
                Assert.Equal(bar + 3, Images());
            });
        }
    }
}
