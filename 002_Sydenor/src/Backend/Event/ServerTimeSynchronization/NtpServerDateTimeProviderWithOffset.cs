/*
 * Server time provider that creates its own NtpServerDateTimeProvider and forwards every call to
 * it. Only ServerTimeUtc, and GetServerTimeSince, which is computed from it, are shifted by a
 * fixed number of seconds. The synchronized flag, the synchronization time and the expiry come
 * from the inner provider unchanged. Synchronization, sync-if-needed and refresh are passed
 * straight through, so the inner provider keeps its own state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MPCommon.TimeSync;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Event.ServerTimeSynchronization
{
    /// <summary>
    /// Debug provider: the synchronized server time moved by a set number of seconds, to try
    /// event starts and time checks with a clock that is off.
    /// </summary>
    public class NtpServerDateTimeProviderWithOffset : IServerDateTimeProvider, IRefreshable
    {
        private readonly NtpServerDateTimeProvider provider;
        private readonly TimeSpan offset;

        public NtpServerDateTimeProviderWithOffset(int offsetSeconds, IEventAggregator messenger, ITimeSynchronizer timeSynchronizer)
        {
            // Negative seconds move the reported time back. For example, 90 gives a server time
            // one and a half minutes ahead of the synchronized one.
            offset = TimeSpan.FromSeconds(offsetSeconds);
            provider = new NtpServerDateTimeProvider(messenger, timeSynchronizer);
        }

        public DateTime ServerTimeUtc => provider.ServerTimeUtc + offset;
        public bool ServerTimeSynchronized => provider.ServerTimeSynchronized;
        /// <summary>
        /// Not shifted, so it can differ from ServerTimeUtc by the offset plus the time elapsed
        /// since synchronization.
        /// </summary>
        public DateTime SynchronizationDateTimeUtc => provider.SynchronizationDateTimeUtc;
        public TimeSpan ServerTimeSynchronizationExpiresIn => provider.ServerTimeSynchronizationExpiresIn;

        public void StartServerTimeSynchronization(bool forceSync = false, CancellationToken ct = default) => provider.StartServerTimeSynchronization(forceSync, ct);
        public Task SynchronizeServerTimeAsync(bool forceSync = false, CancellationToken ct = default) => provider.SynchronizeServerTimeAsync(forceSync, ct);
        /// <summary>
        /// Uses the shifted time. With an offset of 60 and an argument equal to the inner server
        /// time, the result is 60.
        /// </summary>
        public double GetServerTimeSince(DateTime time) => (ServerTimeUtc - time).TotalSeconds;
        public Task SyncTimeIfNeeded(CancellationToken cancellationToken) => provider.SyncTimeIfNeeded(cancellationToken);
        Task IRefreshable.RefreshAsync() => ((IRefreshable)provider).RefreshAsync();
    }
}
