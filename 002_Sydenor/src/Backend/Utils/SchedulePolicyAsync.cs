using System;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Utils
{
    /// <summary>What a scheduled action reports: whether it succeeded and whether to stop the scheduler.</summary>
    public sealed class ScheduledActionResult
    {
        public bool IsSuccess { get; }
        public bool StopScheduler { get; }

        internal ScheduledActionResult(bool isSuccess, bool stopScheduler)
        {
            IsSuccess = isSuccess;
            StopScheduler = stopScheduler;
        }
    }

    public static class ScheduledActionResultFactory
    {
        public static readonly ScheduledActionResult Successful = new ScheduledActionResult(true, false);
        public static readonly ScheduledActionResult SuccessfulStopScheduler = new ScheduledActionResult(true, true);
        public static readonly ScheduledActionResult Failed = new ScheduledActionResult(false, false);
    }

    /// <summary>
    /// Runs an action when its time has come; the owner polls RunIfScheduled (from its refresh
    /// tick). A new policy is due at once. After a run the next one comes an interval later,
    /// unless the action asks to stop the scheduler.
    /// </summary>
    public class SchedulePolicyAsync
    {
        private readonly IClock clock;
        private readonly TimeSpan interval;
        private readonly Func<CancellationToken, Task<ScheduledActionResult>> action;
        private readonly object gate = new object();
        private TimeSpan? nextRun;
        private bool running;

        public SchedulePolicyAsync(IClock clock, TimeSpan interval, Func<CancellationToken, Task<ScheduledActionResult>> action)
        {
            this.clock = clock;
            this.interval = interval;
            this.action = action;
            nextRun = clock.Now;
        }

        /// <summary>The next run comes after the given seconds; zero or less means at the next poll.</summary>
        public void ScheduleNextRun(int seconds)
        {
            lock (gate) nextRun = clock.Now + TimeSpan.FromSeconds(seconds);
        }

        public void ScheduleNotRun()
        {
            lock (gate) nextRun = null;
        }

        public async Task RunIfScheduled(CancellationToken ct)
        {
            lock (gate)
            {
                if (running || !nextRun.HasValue || clock.Now < nextRun.Value)
                {
                    return;
                }

                running = true;
                nextRun = clock.Now + interval;
            }

            ScheduledActionResult result = null;
            try
            {
                result = await action(ct);
            }
            finally
            {
                lock (gate)
                {
                    running = false;
                    if (result != null && result.StopScheduler)
                    {
                        nextRun = null;
                    }
                }
            }
        }
    }

    public static class SchedulePolicyFactory
    {
        public static SchedulePolicyAsync ClockSchedulePolicyAsync(int intervalSeconds, Func<CancellationToken, Task<ScheduledActionResult>> action) =>
            new SchedulePolicyAsync(Clock.ClockInstance, TimeSpan.FromSeconds(intervalSeconds), action);
    }
}
