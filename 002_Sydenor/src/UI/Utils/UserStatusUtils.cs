/*
 * Maps the session's training settings to a user status type plus the id of the route, workout,
 * group ride or event being done, returned together as a tuple.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.UserStatus.Model;

namespace Sydenor.UI.Utils
{
    public static class UserStatusUtils
    {
        public static (UserStatusType, string) GetTrainingActionData(TrainingScreenSettings settings)
        {
            // Several training types collapse into one status: free rides and routes become
            // JustRide, and every workout variant becomes Workout.
            var progressType = settings.ActivityTrainingType switch
            {
                ActivityTrainingType.FreeRide => UserStatusType.JustRide,
                ActivityTrainingType.Route => UserStatusType.JustRide,
                ActivityTrainingType.Workout => UserStatusType.Workout,
                ActivityTrainingType.WorkoutFtpTest => UserStatusType.Workout,
                ActivityTrainingType.PowerControlWorkout => UserStatusType.Workout,
                ActivityTrainingType.SlopeControlWorkout => UserStatusType.Workout,
                ActivityTrainingType.GroupRide => UserStatusType.GroupRide,
                ActivityTrainingType.Race => UserStatusType.Race,
                ActivityTrainingType.CreatorPreview => UserStatusType.Offline,
                _ => UserStatusType.Unknown
            };

            // JustRide reads settings.Route for free rides too, so a route must be set. A missing
            // workout gives a null id, while Offline and Unknown give an empty string. For
            // example, a race returns (Race, EventData.Id).
            var contextId = progressType == UserStatusType.JustRide
                ? settings.Route.Id.ToString()
                : progressType switch
                {
                    UserStatusType.Workout => settings.Workout?.Id.ToString(),
                    UserStatusType.GroupRide => settings.GroupRide.Id,
                    UserStatusType.Race => settings.EventData.Id,
                    _ => string.Empty,
                };
            return (progressType, contextId);
        }
    }
}
