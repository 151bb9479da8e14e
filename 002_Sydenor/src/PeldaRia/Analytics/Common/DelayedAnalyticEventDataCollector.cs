/*
 * Debounces analytic event sending. Each SendAsync call queues the configured delay and awaits
 * delayTask, which runs SendEventInternal. That loop waits one delay per round and folds any calls
 * queued during the wait into a single further round. Only then does it send through the base
 * collector. Failures are logged as warnings and reported as false instead of being thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace PeldaRia.Analytics.Common
{
    public sealed class DelayedAnalyticEventDataCollector : BasicAnalyticEventDataCollector
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly OnlyOneTask<bool> delayTask;
        private readonly TimeSpan defaultDelay;
        private readonly ConcurrentQueue<TimeSpan> delayedQueue;

        public DelayedAnalyticEventDataCollector(IAnalyticEventPool eventPool, IAnalyticEventPublisher analyticEventPublisher, TimeSpan delayed) : base(
            eventPool, analyticEventPublisher)
        {
            defaultDelay = delayed;
            delayTask = new OnlyOneTask<bool>(SendEventInternal);
            delayedQueue = new ConcurrentQueue<TimeSpan>();
        }

        public override async Task SendAsync()
        {
            delayedQueue.Enqueue(defaultDelay);
            await delayTask.GetOrInvokeAsync();
        }

        private async Task<bool> SendEventInternal()
        {
            try
            {
                while (delayedQueue.TryDequeue(out var dValue))
                {
                    await Task.Delay(dValue).ConfigureAwait(false);
                    // Example: three calls arrive during a wait. Two of their entries are dropped
                    // here, and the outer loop dequeues the third, so the burst costs one more
                    // delay, not three.
                    while (delayedQueue.Count > 1)
                    {
                        delayedQueue.TryDequeue(out _);
                    }
                }

                await base.SendAsync();
                // Drops delays queued while the base send was running.
                delayedQueue.Clear();

                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Analytic event can not be sent, cause: {Message}", ex.Message);

                return false;
            }
        }
    }
}
