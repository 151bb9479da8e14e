/*
 * Checks that a sample counts as valid only while it is recent and finite: one second old passes,
 * ten seconds old fails, and NaN fails even at the current time.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Training.Sample;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    public class TrainingSampleValidatorTests
    {
        [Fact]
        public void FreshFiniteSamplesAreValidStaleOrNaNAreNot()
        {
            var now = TimeSpan.FromSeconds(100);

            Assert.True(TrainingSampleValidator.IsValid(new TrainingSample(SydenorAttribute.Power, 200, now - TimeSpan.FromSeconds(1)), now));
            Assert.False(TrainingSampleValidator.IsValid(new TrainingSample(SydenorAttribute.Power, 200, now - TimeSpan.FromSeconds(10)), now));
            Assert.False(TrainingSampleValidator.IsValid(new TrainingSample(SydenorAttribute.Power, double.NaN, now), now));
        }
    }
}
