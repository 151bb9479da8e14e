/*
 * Contract for a clock kept in step with a server. It exposes the UTC server time, the sync state,
 * when the sync happened and how long until it expires, and it offers sync calls that either start
 * work or are awaited.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils.DateTimeHelper
{
    public interface IServerDateTimeProvider
    {
        DateTime ServerTimeUtc { get; }
        bool ServerTimeSynchronized { get; }
        DateTime SynchronizationDateTimeUtc { get; }
        TimeSpan ServerTimeSynchronizationExpiresIn { get; }
        /// <summary>
        /// Returns void, unlike SynchronizeServerTimeAsync, which returns a Task to await.
        /// </summary>
        void StartServerTimeSynchronization(bool forceSync = false, CancellationToken ct = default);
        Task SynchronizeServerTimeAsync(bool forceSync = false, CancellationToken ct = default);
        double GetServerTimeSince(DateTime time);
        Task SyncTimeIfNeeded(CancellationToken cancellationToken = default);
    }
}
