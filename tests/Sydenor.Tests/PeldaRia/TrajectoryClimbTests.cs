/*
 * GetClimb adds only rises, pro rata within a segment. Elevations 100, 110, 104, 124 at 0, 100,
 * 200, 300 m give 5 at 50 m and 10 at 150 m, because the drop to 104 adds nothing. They give 20 at
 * 250 m and the full 30 at the end.
 */
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using Xunit;

namespace Sydenor.Tests.PeldaRia
{
    public class TrajectoryClimbTests
    {
        [Fact]
        public void ClimbDoneSumsOnlyTheRisesUpToTheDistance()
        {
            var trajectory = new Trajectory();
            trajectory.Load(
                new[] { new GeoPoint(0, 0, 100), new GeoPoint(0, 0.001, 110), new GeoPoint(0, 0.002, 104), new GeoPoint(0, 0.003, 124) },
                new double[] { 0, 100, 200, 300 });

            Assert.Equal(5, trajectory.GetClimb(50), 6);
            Assert.Equal(10, trajectory.GetClimb(150), 6);
            Assert.Equal(20, trajectory.GetClimb(250), 6);
            Assert.Equal(trajectory.Climb, trajectory.GetClimb(300), 6);
        }
    }
}
