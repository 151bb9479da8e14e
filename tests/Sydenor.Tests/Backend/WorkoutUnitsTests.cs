/*
 * Checks how workout segment targets convert to and from watts for a rider with the values 70 and
 * 200, and how a ramp segment is split into coloured runs by power zone.
 */
using System.Linq;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.Tests.Support;
using Sydenor.UI.Workout.Chart;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class WorkoutUnitsTests
    {
        [Theory]
        [InlineData(SegmentType.Power, 250, 250)]
        [InlineData(SegmentType.PowerWeight, 3, 210)]
        [InlineData(SegmentType.Ftp, 75, 150)]
        public void SegmentTargetsTurnIntoWattsForTheRider(SegmentType type, double value, double watts)
        {
            // The expected watts follow from the two rider values: 3 W/kg × 70 = 210 W, and 75 %
            // of 200 = 150 W. The reverse conversion must give back the same value, to four
            // places.
            Assert.Equal(watts, type.ConvertWorkoutUnitsToWatts(value, 70, 200), 6);
            Assert.Equal(value, type.ConvertWattsToWorkoutUnits(watts, 70, 200), 4);
        }

        [Fact]
        public void SlopeTargetsAreNoPower()
        {
            Assert.True(double.IsNaN(SegmentType.Slope.ConvertWorkoutUnitsToWatts(5, 70, 200)));
        }

        [Fact]
        public void ARampInWattsTakesTheZoneColoursOfItsShareOfTheFtp()
        {
            var zones = new UserZonesContainer { Zones = new[] { new UserZoneItemsContainer { Type = ZoneType.Power, Items = new[]
            {
                new UserZoneItem { PercentMin = 0, PercentMax = 55, Color = "#0000FF" },
                new UserZoneItem { PercentMin = 56, PercentMax = 200, Color = "#FF0000" }
            } } } };
            // The fake returns the two power zones only for GetUserZones and null for everything
            // else; the instance is discarded, so only its construction counts.
            _ = new FtpZoneInfo(Fake<IUserProfileManager>.Of((name, _) => name == nameof(IUserProfileManager.GetUserZones) ? zones : null));

            // 100 W to 150 W at an FTP of 200 is 50 % to 75 %: the ramp starts in the first zone and ends in the second.
            var ramp = new WorkoutSegment(60, IntervalType.Ramp, default, SegmentType.Power, 100, 100, 150, SegmentType.None, 0, 0, false, 0);

            // Exactly two runs are expected, blue then red, one for each zone the ramp crosses.
            Assert.Equal(new[] { "#0000FF".FromHex(), "#FF0000".FromHex() }, ramp.GetSubsegments(200, 70, 0, 3).Select(run => run.Color));
        }
    }
}
