/*
 * Checks SegmentType's conversions between a segment's target and watts in both directions.
 */
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class WorkoutUnitsTests
    {
        /// <summary>
        /// With 70 and 200 passed, a PowerWeight of 3 gives 3 × 70 = 210 and an Ftp of 75 gives 75%
        /// of 200 = 150.
        /// </summary>
        [Theory]
        [InlineData(SegmentType.Power, 250, 250)]
        [InlineData(SegmentType.PowerWeight, 3, 210)]
        [InlineData(SegmentType.Ftp, 75, 150)]
        public void SegmentTargetsTurnIntoWattsForTheRider(SegmentType type, double value, double watts)
        {
            Assert.Equal(watts, type.ConvertWorkoutUnitsToWatts(value, 70, 200), 6);
            Assert.Equal(value, type.ConvertWattsToWorkoutUnits(watts, 70, 200), 4);
        }

        [Fact]
        public void SlopeTargetsAreNoPower()
        {
            Assert.True(double.IsNaN(SegmentType.Slope.ConvertWorkoutUnitsToWatts(5, 70, 200)));
        }
    }
}
