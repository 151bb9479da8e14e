/*
 * Maps training prepare settings to a loading screen content type.
 */
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.LoadingScreens;

namespace Sydenor.UI.Training.Loading {
    public static class TrainingLoadingScreenContentTypeUtils {
        /// <summary>
        /// The checks run in priority order and the first match wins, so watch mode yields Spectate
        /// even for a tutorial, and a WorkoutId other than zero yields Workout even when an event
        /// session id is set. JustRide is returned when no check matches.
        /// </summary>
        public static TrainingLoadingScreenContentType GetContentType(TrainingPrepareSettingsData settings) {
            if (settings.WatchMode) {
                return TrainingLoadingScreenContentType.Spectate;
            }

            if (settings.Tutorial) {
                return TrainingLoadingScreenContentType.Tutorial;
            }

            if (settings.WorkoutId != 0) {
                return TrainingLoadingScreenContentType.Workout;
            }

            if (!string.IsNullOrEmpty(settings.EventSessionId)) {
                return TrainingLoadingScreenContentType.Event;
            }

            if (settings.RaceMode) {
                return TrainingLoadingScreenContentType.TimeTrial;
            }

            return TrainingLoadingScreenContentType.JustRide;
        }
    }
}
