using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Activity
{
    public interface IActivityManager
    {
        /// <summary>
        /// Keeps the activity on the device, so a failed upload can be tried again later.
        /// </summary>
        Task SaveAsync(ITrainingActivity activity, CancellationToken ct = default);

        /// <returns>The server's id of the activity, or null.</returns>
        Task<string> UploadActivityAsync(ITrainingActivity trainingActivity, CancellationToken ct = default);

        Task<string> TryReuploadActivityAsync(Guid localId, CancellationToken ct);

        string GetServerId(Guid localId);

        ActivityUploadState GetActivityUploadState(Guid localId);

        /// <summary>Drops the activities kept on the device.</summary>
        void ClearCachedData();
    }

    public interface ITrainingActivityFactory
    {
        ITrainingActivity CreateActivity(ITraining training);
    }
}
