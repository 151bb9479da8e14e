/*
 * Checks how ChallengeItem turns server challenge data into segments: the order of segments,
 * conversion of a distance value into its target's unit, progress fractions capped at 1, and
 * signed and completed flags taken from the user status and segment completion. The second test
 * covers time and attribute segments sent without a unit.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.Challenge;
using ArApp.Bff.Model.Response;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Challenge.Models;
using Xunit;

namespace Sydenor.Tests.Backend.Goals
{
    public class ChallengeProgressTests
    {
        /// <summary>
        /// Builds raw segment data; target and value are nullable because a route segment carries
        /// only a target.
        /// </summary>
        private static ChallengeContractSegmentItemData Segment(ChallengeContractSegmentType type, int? target, int? value, string unit = null, bool completed = false) =>
            new ChallengeContractSegmentItemData { ContractSegmentType = type, Target = target, Value = value, Unit = unit, IsCompleted = completed };

        [Fact]
        public void Segments_count_their_progress_in_their_own_units_and_the_challenge_completes_with_all_of_them()
        {
            var challenge = new ChallengeItem(new ChallengeTileViewModelContractData
            {
                Id = "ch-mix", UserStatus = ChallengeContractUserStatus.Registered, Status = ChallengeContractStatus.Actual,
                ChallengeSegments = new List<ChallengeContractSegmentItemData>
                {
                    Segment(ChallengeContractSegmentType.Route, 7, null, completed: true),
                    Segment(ChallengeContractSegmentType.Distance, 200000, 800, "m"),
                    Segment(ChallengeContractSegmentType.Time, 18000, 3600, "s"),
                    Segment(ChallengeContractSegmentType.Attribute, 10, 25)
                }
            });

            // IsSigned follows the Registered user status, and the challenge is not completed
            // while any segment is unfinished.
            Assert.True(challenge.IsSigned);
            Assert.False(challenge.IsCompleted);
            // Unfinished segments come first; the route segment's target is the route to ride.
            Assert.Equal(ChallengeSegmentType.Route, challenge.ChallengeSegments.Last().SegmentType);
            Assert.Equal(7, challenge.ChallengeSegments.Last().RouteId);

            // 800 m of 200 km are counted in the target's unit: 0.8 of 200 km.
            var distance = challenge.ChallengeSegments.Single(s => s.SegmentType == ChallengeSegmentType.Distance);
            Assert.Equal("km", distance.Unit);
            Assert.Equal(0.8, distance.Value, 3);
            // Progress is value over target in the same unit: 0.8 / 200 = 0.004.
            Assert.Equal(0.004f, distance.GetProgress(), 4);
            // 3600 of 18000 seconds gives 0.2.
            Assert.Equal(0.2f, challenge.ChallengeSegments.Single(s => s.SegmentType == ChallengeSegmentType.Time).GetProgress(), 4);
            // A value past the target counts as the target.
            Assert.Equal(1f, challenge.ChallengeSegments.Single(s => s.SegmentType == ChallengeSegmentType.Attribute).GetProgress());

            // Without a UserStatus the challenge is not signed, yet it counts as completed because
            // its only segment is.
            var done = new ChallengeItem(new ChallengeTileViewModelContractData
            {
                Id = "ch-done", ChallengeSegments = new List<ChallengeContractSegmentItemData> { Segment(ChallengeContractSegmentType.Route, 7, null, completed: true) }
            });
            Assert.False(done.IsSigned);
            Assert.True(done.IsCompleted);
        }

        [Fact]
        public void A_time_or_attribute_segment_that_comes_without_a_unit_still_shows_its_progress()
        {
            // Time values carry their own formatting; an attribute shows its bare numbers.
            var time = new ChallengeSegmentItem(Segment(ChallengeContractSegmentType.Time, 18000, 3600));
            // A time segment without a unit still gets a single space as its unit text.
            Assert.Equal(" ", time.GetProgressParts(UnitSystem.Metric).Unit);
            var attribute = new ChallengeSegmentItem(Segment(ChallengeContractSegmentType.Attribute, 10, 4));
            // An attribute segment gives target, value and a null unit, as plain whole numbers.
            Assert.Equal(("10", "4", (string)null), attribute.GetProgressParts(UnitSystem.Metric));
        }
    }
}
