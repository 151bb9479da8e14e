/*
 * Rides the physics model from standstill in 0.1 s steps and checks the resulting speeds against
 * resistance, slope, drafting and coasting. It also checks the slope flattening rule.
 */
using System;
using Sydenor.Backend.Training.Physics;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    public class RiderPhysicsTests
    {
        private static double Ride(RiderPhysics model, double power, double slope, double draft, double seconds)
        {
            double speed = 0;
            // Each step feeds the last speed back in as the starting speed.
            for (var t = 0.0; t < seconds; t += 0.1)
                speed = model.CalculateSpeed(speed, power, slope, draft, 0.1);
            return speed;
        }

        [Fact]
        public void SteadyPowerReachesTheSpeedWherePowerMeetsResistance()
        {
            var model = new RiderPhysics(75, BikePhysicalModelProperties.DefaultRoad);
            var speed = Ride(model, 200, 0, 0, 300);

            var resistancePower = model.GetOpposingForce(speed, 0).Total * speed;
            Assert.InRange(speed, 8, 11);
            // At steady speed the resistance power equals 200 W times the drivetrain efficiency.
            // The comparison uses precision 0, so it must match to about half a watt.
            Assert.Equal(200 * BikePhysicalModelProperties.DefaultRoad.DrivetrainEfficiency, resistancePower, 0);
        }

        [Fact]
        public void ClimbsAreSlowerAndDraftingIsFaster()
        {
            var model = new RiderPhysics(75, BikePhysicalModelProperties.DefaultRoad);
            var flat = Ride(model, 200, 0, 0, 300);

            Assert.True(Ride(model, 200, 0.05, 0, 300) < flat);
            // A 0.05 slope must end slower than the flat ride, and a 0.3 draft must end faster.
            Assert.True(Ride(model, 200, 0, 0.3, 300) > flat);
        }

        [Fact]
        public void CoastingUphillStopsAndNeverRollsBackwards()
        {
            var model = new RiderPhysics(75, BikePhysicalModelProperties.DefaultRoad);
            var speed = 5.0;
            for (var i = 0; i < 100; i++)
                speed = model.CalculateSpeed(speed, 0, 0.08, 0, 0.5);

            // 100 steps of 0.5 s at zero power on a 0.08 slope, starting at 5 m/s, must end at
            // exactly 0, never below it.
            Assert.Equal(0, speed);
        }

        [Fact]
        public void FlattenSlopeHalvesOnlyTheSteepPart()
        {
            Assert.Equal(0.05, RiderPhysics.FlattenSlope(0.05));
            // The cases fit halving the part beyond 0.1: 0.1 + (0.2 − 0.1) / 2 = 0.15, and the
            // same below −0.1.
            Assert.Equal(0.15, RiderPhysics.FlattenSlope(0.2), 10);
            Assert.Equal(-0.15, RiderPhysics.FlattenSlope(-0.2), 10);
        }
    }
}
