using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Timer
{
    /// <summary>
    /// Training clock on the monotonic app clock. Time counts only while running; TotalTime counts
    /// from the start, pauses included.
    /// </summary>
    public class TrainingTimer
    {
        private readonly IClock clock;
        private TimeSpan? startedAt;
        private TimeSpan? pausedAt;
        private TimeSpan pausedTotal;

        public TrainingTimer() : this(Clock.ClockInstance)
        {
        }

        public TrainingTimer(IClock clock)
        {
            this.clock = clock;
        }

        public bool IsRunning => startedAt.HasValue && !pausedAt.HasValue;

        public double TotalTime => startedAt.HasValue ? (clock.Now - startedAt.Value).TotalSeconds : 0;

        public double Time => startedAt.HasValue
            ? ((pausedAt ?? clock.Now) - startedAt.Value - pausedTotal).TotalSeconds
            : 0;

        /// <summary>Moving time at the last pause.</summary>
        public double LastPauseTime { get; private set; }

        /// <summary>Total time at the last pause.</summary>
        public double LastPauseTotalTime { get; private set; }

        public void Start()
        {
            startedAt ??= clock.Now;
            pausedAt = null;
        }

        public void Pause()
        {
            if (!IsRunning)
            {
                return;
            }
            LastPauseTime = Time;
            LastPauseTotalTime = TotalTime;
            pausedAt = clock.Now;
        }

        public void Resume()
        {
            if (startedAt.HasValue && pausedAt.HasValue)
            {
                pausedTotal += clock.Now - pausedAt.Value;
                pausedAt = null;
            }
        }
    }
}
