/*
 * Maps training screen settings to the user status type and entity id reported for the current
 * training. The training type chooses the status, then the status chooses which settings object
 * supplies the id.
 */
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.UserStatus.Model;
using Sydenor.UI.Training;

namespace Sydenor.Backend.UserStatus
{
    public static class UserStatusUtils
    {
        public static (UserStatusType type, string id) GetTrainingActionData(TrainingScreenSettings settings)
        {
            // Free rides and routes both map to JustRide, and every workout variant maps to
            // Workout. Creator preview maps to Offline, and any type not listed maps to Unknown.
            UserStatusType type = settings.ActivityTrainingType switch
            {
                ActivityTrainingType.FreeRide => UserStatusType.JustRide,
                ActivityTrainingType.Route => UserStatusType.JustRide,
                ActivityTrainingType.Workout => UserStatusType.Workout,
                ActivityTrainingType.WorkoutFtpTest => UserStatusType.Workout,
                ActivityTrainingType.PowerControlWorkout => UserStatusType.Workout,
                ActivityTrainingType.SlopeControlWorkout => UserStatusType.Workout,
                ActivityTrainingType.Race => UserStatusType.Race,
                ActivityTrainingType.GroupRide => UserStatusType.GroupRide,
                ActivityTrainingType.CreatorPreview => UserStatusType.Offline,
                _ => UserStatusType.Unknown
            };

            // JustRide reads settings.Route, so a free ride takes its id from the route as well. A
            // missing workout gives a null id through the null-conditional, while unmatched
            // statuses give an empty string. For example, Race returns EventData.Id.
            string id = type switch
            {
                UserStatusType.JustRide or UserStatusType.TimeTrial => settings.Route.Id.ToString(),
                UserStatusType.Workout => settings.Workout?.Id.ToString(),
                UserStatusType.GroupRide => settings.GroupRide.Id,
                UserStatusType.Race => settings.EventData.Id,
                _ => string.Empty
            };

            return (type, id);
        }
    }
}
