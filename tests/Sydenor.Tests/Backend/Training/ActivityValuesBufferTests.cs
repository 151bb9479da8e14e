using Sydenor.Backend.Training.Sample;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    public class ActivityValuesBufferTests
    {
        [Fact]
        public void MovingAverageTakesTheLastSecondsAndSkipsMissingSamples()
        {
            var buffer = new ActivityValuesBuffer();
            Assert.True(double.IsNaN(buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds)));
            foreach (var value in new[] { 500, 100, 200, double.NaN, 300 })
                buffer.Add(value);

            Assert.Equal(250, buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds));
            Assert.Equal(275, buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan10Seconds));
        }
    }
}
