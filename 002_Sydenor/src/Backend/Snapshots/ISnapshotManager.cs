/*
 * IsPanorama is write-only. Of the two uploads, only UploadSnapshot returns a success flag.
 * Uploaded snapshots are retrieved by training session id.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Snapshots.Model;

namespace Sydenor.Backend.Snapshots
{
    public interface ISnapshotManager
    {
        bool IsPanorama { set; }
        bool SnapshotTakeAvailable { get; }

        Task UploadAccomplishmentImage(SnapshotImageInfo image);
        Task<ActivitySummarySnapshotsViewModel> GetUploadedSnapshots(Guid trainingSessionId);
        Task PersistSelectedSnapshots(PersistMediaActivityInfo snapshots);
        Task<bool> UploadSnapshot(SnapshotImageInfo image);
    }
}
