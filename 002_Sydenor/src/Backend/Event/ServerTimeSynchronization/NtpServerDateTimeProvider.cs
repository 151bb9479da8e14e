/*
 * Estimates server UTC time by running a time synchronization and recording both a monotonic Clock
 * reading and DateTime.UtcNow at that moment. Later reads add the elapsed clock time and the
 * measured offset to that instant. A sync counts as valid for 20 minutes. Renewal runs from the
 * refresh scheduler, from explicit calls and when the app regains focus, and every run goes
 * through the syncTask wrapper. After each successful run, a ServerTimeSynchronizedMessage
 * carrying the offset is published.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using MPCommon.TimeSync;
using NLog;
using Sydenor.Backend.Common.Messages;
using Sydenor.Backend.Event.ServerTimeSynchronization;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.Event.ServerTimeSynchronization {
    [UsedImplicitly]
    public class NtpServerDateTimeProvider : EventAggregatorSubscriber,
        IServerDateTimeProvider, IRefreshable, IHandle<ApplicationFocusChangedMessage> {
        private readonly ITimeSynchronizer timeSynchronizer;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// How long a sync counts as valid; it drives ServerTimeSynchronized, the expiry countdown
        /// and the scheduler interval.
        /// </summary>
        private static readonly TimeSpan SynchronizationValidTimeSpan = TimeSpan.FromMinutes(20);
        /// <summary>
        /// An offset beyond plus or minus one minute is only logged as a warning; it is still
        /// applied.
        /// </summary>
        private static readonly TimeSpan OffsetWarningLimit = TimeSpan.FromMinutes(1);
        /// <summary>
        /// A fifth of the validity span, so 20 minutes becomes 1200 s / 5 = 240 s between scheduled
        /// checks.
        /// </summary>
        private static readonly int TimeSyncSchedulerIntervalInSeconds = (int) (SynchronizationValidTimeSpan.TotalSeconds / 5);

        /// <summary>
        /// The offset from the last successful sync; a failed attempt leaves the previous value in
        /// place.
        /// </summary>
        private TimeSpan serverTimeOffset;
        private readonly OnlyOneTask<bool> syncTask;
        private readonly SchedulePolicyAsync syncTimeScheduler;

        /// <summary>
        /// Inner clock that is used for computing server utc time.
        /// </summary>
        private TimeSpan synchronizationClockTime = TimeSpan.MinValue;

        /// <summary>
        /// Set together with synchronizationClockTime, so the pair marks the same instant on both
        /// clocks.
        /// </summary>
        public DateTime SynchronizationDateTimeUtc { get; private set; }

        /// <summary>
        /// Returns MinValue before any sync and goes negative after expiry; for example, a sync at
        /// clock 100 s read at 400 s gives 100 + 1200 - 400 = 900 s left.
        /// </summary>
        public TimeSpan ServerTimeSynchronizationExpiresIn {
            get {
                if (synchronizationClockTime == TimeSpan.MinValue)
                    return TimeSpan.MinValue;

                return synchronizationClockTime + SynchronizationValidTimeSpan - Clock.Now;
            }
        }

        /// <summary>
        /// False before the first sync and again once 20 minutes of clock time have passed since
        /// the last success.
        /// </summary>
        public bool ServerTimeSynchronized {
            get {
                return synchronizationClockTime != TimeSpan.MinValue
                       && Clock.Now - synchronizationClockTime < SynchronizationValidTimeSpan;
            }
        }

        /// <summary>
        /// Throws before the first sync but keeps extrapolating after expiry, so callers that need
        /// freshness should check ServerTimeSynchronized.
        /// </summary>
        public DateTime ServerTimeUtc {
            get {
                if (synchronizationClockTime == TimeSpan.MinValue)
                    throw new RaceTimeNotSynchronizedException("Synchronization Clock Time must be done before accessing ServerTimeUtc");

                var timeDifference = Clock.Now - synchronizationClockTime;
                // For example, a sync at 12:00:00 UTC with 30 s elapsed since and a +2 s offset
                // gives 12:00:32.
                return SynchronizationDateTimeUtc + timeDifference + serverTimeOffset;
            }
        }

        public NtpServerDateTimeProvider(IEventAggregator messenger, ITimeSynchronizer timeSynchronizer) : base(messenger, true) {
            this.timeSynchronizer = timeSynchronizer;
            // The scheduler's action is TrySyncTimeIfNeeded with a 240 s interval; it is driven by
            // RunIfScheduled in RefreshAsync.
            syncTimeScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(
                TimeSyncSchedulerIntervalInSeconds, TrySyncTimeIfNeeded);
            syncTask = new OnlyOneTask<bool>(SynchronizeServerTimeInternalAsync);
        }

        /// <summary>
        /// Fire-and-forget wrapper around SynchronizeServerTimeAsync for callers that do not await.
        /// </summary>
        public void StartServerTimeSynchronization(bool forceSync = false, CancellationToken ct = default) {
            SynchronizeServerTimeAsync(forceSync, ct).AsyncCall();
        }

        public async Task SynchronizeServerTimeAsync(bool forceSync = false,
            CancellationToken ct = default) {

            // A still-valid sync is reused unless forceSync is set.
            if (!forceSync && ServerTimeSynchronized)
                return;

            await syncTask.GetOrInvokeAsync(ct);
        }

        /// <summary>
        /// Synchronize server time by packages of message exchange between client and NTP server.
        /// The more packets of message exchange, the accuracy is increased.
        /// It takes time until packages are exchanged.
        /// </summary>
        private async Task<bool> SynchronizeServerTimeInternalAsync(CancellationToken ct = default) {
            bool success = false;
            try {
                var response = await timeSynchronizer.SynchronizeAsync(ct);
                    
                Log.Info("Server time synchronization finished offset: {TimeOffset}", response.Offset);

                // The offset is stored before the range check, so a large offset is applied as
                // well as logged.
                serverTimeOffset = response.Offset;

                if (serverTimeOffset < -OffsetWarningLimit || OffsetWarningLimit < serverTimeOffset) {
                    Log.Warn("Server time synchronization finished with higher offset than expected "
                               + "[LocalUtc: {LocalUtc}, Offset: {TimeOffset}, NtpPackages: {@NtpPackages}]",
                        DateTime.UtcNow, serverTimeOffset, response);
                }
                // Both timestamps are taken after the exchange completes, so ServerTimeUtc
                // measures elapsed time from here.
                synchronizationClockTime = Clock.Now;
                SynchronizationDateTimeUtc = DateTime.UtcNow;
                success = true;
            } catch (Exception e) {
                Log.Warn(e, $"Failed to synchronize server time.");
                success = false;
            }

            // Publishes the synchronized message only when success is true; failures publish
            // nothing.
            StopServerTimeSynchronization(success);
            return success;
        }

        /// <summary>
        /// Returns at once while still valid; otherwise it syncs, honours cancellation and throws
        /// ServerTimeSynchronizationException if the time is still not synchronized.
        /// </summary>
        public async Task SyncTimeIfNeeded(CancellationToken cancellationToken) {
            if (ServerTimeSynchronized)
                return;

            await SynchronizeServerTimeAsync(ct: cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            
            if (!ServerTimeSynchronized)
                throw new ServerTimeSynchronizationException("Server time cannot be synchronized!");
        }

        /// <summary>
        /// Positive when time is earlier than the current server time; it throws like ServerTimeUtc
        /// before the first sync.
        /// </summary>
        public double GetServerTimeSince(DateTime time) => (ServerTimeUtc - time).TotalSeconds;

        /// <summary>
        /// Refresh runs only trigger the scheduler, which decides whether the interval has passed.
        /// </summary>
        async Task IRefreshable.RefreshAsync() {
            await syncTimeScheduler.RunIfScheduled(CancellationToken.None);
        }

        /// <summary>
        /// Logs any failure, cancellation included, and reports it as a Failed result instead of
        /// throwing.
        /// </summary>
        private async Task<ScheduledActionResult> TrySyncTimeIfNeeded(CancellationToken ct) {
            try {
                await SyncTimeIfNeeded(ct);
                return ScheduledActionResultFactory.Successful;
            } catch (Exception e) {
                Log.Warn(e, $"Failed to synchronize server time.");
                return ScheduledActionResultFactory.Failed;
            }
        }

        private void StopServerTimeSynchronization(bool success) {
            // The message carries the offset just measured; the null-conditional skips publishing
            // when there is no messenger.
            if (success)
                messenger?.PublishOnCurrentThread(new ServerTimeSynchronizedMessage(serverTimeOffset));
        }

        /// <summary>
        /// Ignores focus loss; on focus gain it calls syncTask directly, skipping the
        /// ServerTimeSynchronized check, so even a still-valid sync is renewed.
        /// </summary>
        public void Handle(ApplicationFocusChangedMessage message) {
            if (!message.HasFocus)
                return;

            syncTask.GetOrInvokeAsync().AsyncCall();
        }
    }
}
