/*
 * Checks three training helpers: which nearby riders the drafting controller draws from, when the
 * braking estimator announces a slow stretch, and how normalized power weighs uneven effort.
 * StepMaxSpeed gives a route with no limit until 130 m and a limit of 8 from there on.
 */
using System.Linq;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    public class DraftingAndBrakingTests
    {
        private class StepMaxSpeed : IRouteMaxSpeed
        {
            public double GetMaxSpeedAtDistance(double distance) => distance >= 130 ? 8 : double.PositiveInfinity;
        }

        [Fact]
        public void DraftComesOnlyFromAWheelCloseAheadInTheSameLane()
        {
            var drafting = new DraftingController(1, new RiderPhysics(75, BikePhysicalModelProperties.DefaultRoad));

            // Rider 2 is 2.5 ahead, rider 3 is 20 ahead and rider 4 is at −2, all with 0.0 as the
            // third value. Only rider 2 is close ahead, which gives a full factor and a partial
            // saving.
            drafting.Update(0, 12, new[] { (2, 2.5, 0.0), (3, 20.0, 0.0), (4, -2.0, 0.0) });
            Assert.Equal(1, drafting.Factor);
            Assert.InRange(drafting.PowerPercentSaving, 1, 99);

            drafting.ExcludedRiderIds.Add(2);
            // With rider 2 excluded, the only other rider is at 2.5 but has 1.5 as the third
            // value, so no draft is found and nothing is saved.
            drafting.Update(0, 12, new[] { (2, 2.5, 0.0), (5, 2.5, 1.5) });
            Assert.False(drafting.IsDraftingActive);
            Assert.Equal(0, drafting.PowerSaving);
        }

        [Fact]
        public void BrakingIsAnnouncedBeforeTheSlowPartAndAfterItEnds()
        {
            var estimator = new BrakingEstimator(new StepMaxSpeed());

            estimator.Update(0, 100, 15, false);
            Assert.Equal(BrakingEstimator.BrakingEvent.WillStartBraking, estimator.Event);
            // At 15 m/s, the 30 m left before the limit take 2 s, checked to one decimal place.
            Assert.Equal(2, estimator.EventTime, 1);

            estimator.Update(1, 130, 8, true);
            Assert.Equal(BrakingEstimator.BrakingEvent.Braking, estimator.Event);

            estimator.Update(2, 140, 8, false);
            // Past the step, with the braking flag false, the estimator reports that braking has
            // ended.
            Assert.Equal(BrakingEstimator.BrakingEvent.HasStoppedBraking, estimator.Event);
        }

        [Fact]
        public void NormalizedPowerWeighsSurgesAboveTheAverage()
        {
            var steady = Enumerable.Repeat(200.0, 120).ToList();
            // i / 30 % 2 alternates 30-sample blocks of 100 and 300, averaging 200 like the steady
            // ride.
            var surges = Enumerable.Range(0, 120).Select(i => i / 30 % 2 == 0 ? 100.0 : 300.0).ToList();

            Assert.Equal(200, RealRider.CalculateNormalizedPower(steady, 30), 6);
            Assert.True(RealRider.CalculateNormalizedPower(surges, 30) > 200);
            // Ten samples cannot fill one 30-sample window, so the result is NaN.
            Assert.True(double.IsNaN(RealRider.CalculateNormalizedPower(steady.Take(10).ToList(), 30)));
        }
    }
}
