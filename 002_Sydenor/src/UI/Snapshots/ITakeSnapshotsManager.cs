/*
 * Snapshot contract. SetNewSession takes the session id, training, screenshot maker, AR controller
 * and activity type. Manual snapshots return a Task to await, while automatic ones are a
 * synchronous attempt.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.Snapshots;

namespace Sydenor.UI.Snapshots
{
    public interface ITakeSnapshotsManager
    {
        void SetNewSession(Guid sessionId, ITraining training, ScreenshotMaker screenshotMaker, TrainingARController arController, ActivityTrainingType activityTrainingType);
        Task TakeManualSnapshotAsync();
        void TryTakeAutoSnapshot();
    }
}
