using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Logging
{
    public interface ILoggingManager
    {
        void SetScreenName(string screen);

        void SetActivityMetadata(TrainingPrepareSettingsData settings);

        void SetUserMetadata(string key, string value);

        void EnableMonitoring(DiagnosticsLevelType level);

        void Close();

        /// <summary>
        /// Send a training as completed in new firebase analytics event following in-app activities
        /// </summary>
        void FinishActivity();

        /// <summary>
        /// Meant to be called at start-up so a crash in the last session gets reported.
        /// </summary>
        void HandlePreviousAppCrash();
    }
}
