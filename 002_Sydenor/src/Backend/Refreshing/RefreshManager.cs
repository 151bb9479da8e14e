/*
 * Runs all registered refreshables on the UI thread every two seconds after Start. A reset event
 * marks a run in progress, so timer ticks that arrive while a run is unfinished are skipped
 * instead of queued. Dispose stops the timer, and later calls to Start do nothing.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using System;
using System.Threading;

namespace Sydenor.Backend.Refreshing
{
    [UsedImplicitly]
    public class RefreshManager : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(2);

        private readonly Timer timer;
        private readonly Refreshables refreshables = new Refreshables();
        /// <summary>
        /// Starts signalled, which means no run is in progress.
        /// </summary>
        private readonly ManualResetEventSlim mre = new ManualResetEventSlim(true);

        private bool isDisposed;

        public RefreshManager()
        {
            // Created without a due time, so nothing runs until Start sets the schedule.
            timer = new Timer(new global::PeldaRia.Utils.Threading.TimerCallbackMonitor(TimerTick));
        }

        public void Start()
        {
            if (isDisposed)
            {
                return;
            }

            // The first tick fires immediately, and later ticks fire every two seconds.
            timer.Change(TimeSpan.Zero, Period);
        }

        public void Register(IRefreshable obj)
        {
            refreshables.Register(obj);
        }

        private void TimerTick(object state)
        {
            // A zero timeout checks the event without blocking the timer thread.
            if (!mre.Wait(0))
            {
                // ongoing operation, still waiting for response from api get, 
                // no need to call it again
                return;
            }

            // Reset before dispatching, so ticks arriving during the run return early.
            mre.Reset();

            Execute.BeginOnUIThread(async () =>
            {
                try
                {
                    await refreshables.Run();
                }
                finally
                {
                    // Runs even when Run throws, so a failing run does not stop all later ticks.
                    mre.Set();
                }
            });
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            timer.Dispose();
            mre.Dispose();
            isDisposed = true;
        }
    }
}
