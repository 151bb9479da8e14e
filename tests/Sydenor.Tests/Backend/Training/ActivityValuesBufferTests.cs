/*
 * Feeds an ActivityValuesBuffer and checks its moving averages, with each Add counting as one
 * second, as the expected numbers show.
 */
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
            // An empty buffer gives NaN, not 0.
            Assert.True(double.IsNaN(buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds)));
            foreach (var value in new[] { 500, 100, 200, double.NaN, 300 })
                buffer.Add(value);

            // The 3 s window holds 200, NaN and 300. NaN is skipped, so (200 + 300) / 2 = 250. The
            // 10 s window holds all five values, and the four finite ones give 1100 / 4 = 275.
            Assert.Equal(250, buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds));
            Assert.Equal(275, buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan10Seconds));
        }

        [Fact]
        public void ResetMovingAverageRestartsOnlyThePickedWindows()
        {
            var buffer = new ActivityValuesBuffer();
            foreach (var value in new[] { 100, 100, 100, 100 })
                buffer.Add(value);

            // The 3 s and 5 s windows restart; the 10 s one keeps the samples before the reset.
            buffer.ResetMovingAverageStats(window => window <= 5);
            Assert.True(double.IsNaN(buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds)));
            buffer.Add(400);

            Assert.Equal(400, buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds));
            Assert.Equal(400, buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan5Seconds));
            // After the reset the short windows hold only 400. The 10 s window holds four 100s and
            // the 400, so (400 + 400) / 5 = 160.
            Assert.Equal(160, buffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan10Seconds));
        }
    }
}
