/*
 * Drives TrainingTimer with a hand-set clock to check that moving time leaves pauses out while
 * total time keeps them.
 */
using System;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Training.Timer;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    public class TrainingTimerTests
    {
        private sealed class ManualClock : IClock
        {
            public TimeSpan Now { get; set; }
        }

        [Fact]
        public void MovingTimeLeavesOutPausesWhileTotalTimeKeepsThem()
        {
            // Starting at 50 s shows that times are measured from Start, not from the clock's
            // zero.
            var clock = new ManualClock { Now = TimeSpan.FromSeconds(50) };
            var timer = new TrainingTimer(clock);

            timer.Start();
            clock.Now += TimeSpan.FromSeconds(100);
            timer.Pause();
            clock.Now += TimeSpan.FromSeconds(30);

            Assert.Equal(100, timer.Time, 6);
            Assert.Equal(130, timer.TotalTime, 6);
            // LastPauseTotalTime is the total at the moment of the pause, 100 s, before the 30 s
            // of pause are added.
            Assert.Equal(100, timer.LastPauseTotalTime, 6);

            timer.Resume();
            clock.Now += TimeSpan.FromSeconds(20);

            // After resuming, 20 s more gives 100 + 20 moving and 130 + 20 total.
            Assert.Equal(120, timer.Time, 6);
            Assert.Equal(150, timer.TotalTime, 6);
        }
    }
}
