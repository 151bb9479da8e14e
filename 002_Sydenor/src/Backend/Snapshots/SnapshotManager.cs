/*
 * Uploads ride snapshots to remote media storage keyed by training session. It reads back a
 * session's media links for the activity summary and passes the user's selection on to be kept.
 * Upload failures are logged and turned into a false result instead of an exception. The panorama
 * flag is set from outside and only controls whether taking a snapshot is offered.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.Storage;
using Sydenor.Backend.Snapshots.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.Snapshots
{
    /// <summary>
    /// Uploads the ride's pictures to the activity's media storage and keeps the ones the user
    /// selects. No snapshot is taken while the camera shows a panorama.
    /// </summary>
    public class SnapshotManager : ISnapshotManager
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly IRemoteStorage<SnapshotImageInfo> storage;
        private readonly ISignalRAppStateProvider appStateProvider;

        public SnapshotManager(IRemoteStorage<SnapshotImageInfo> storage, ISignalRAppStateProvider appStateProvider)
        {
            this.storage = storage ?? throw new ArgumentNullException(nameof(storage));
            this.appStateProvider = appStateProvider;
        }

        /// <summary>
        /// Write-only from outside: callers set it, and only SnapshotTakeAvailable reads it.
        /// </summary>
        public bool IsPanorama { private get; set; }

        public bool SnapshotTakeAvailable => !IsPanorama;

        /// <summary>
        /// Shares the snapshot upload path, so a failed upload is only logged and is not reported
        /// to the caller.
        /// </summary>
        public async Task UploadAccomplishmentImage(SnapshotImageInfo image) => await UploadSnapshot(image).ConfigureAwait(false);

        public async Task<bool> UploadSnapshot(SnapshotImageInfo image)
        {
            try
            {
                await storage.PublishAsync(image).ConfigureAwait(false);
                return true;
            }
            catch (Exception e)
            {
                // Uses null-conditional access so that a null image can still be logged.
                Log.Warn(e, "Snapshot upload failed [Type: {Type}, Session: {Session}]", image?.SnapshotType, image?.TrainingSessionId);
                return false;
            }
        }

        public async Task<ActivitySummarySnapshotsViewModel> GetUploadedSnapshots(Guid trainingSessionId) =>
            new(await storage.GetMediaUrls(trainingSessionId.ToString()).ConfigureAwait(false));

        /// <summary>
        /// Passes the selection straight to storage; errors there reach the caller.
        /// </summary>
        public Task PersistSelectedSnapshots(PersistMediaActivityInfo snapshots) => storage.PersistSelected(snapshots);
    }
}
