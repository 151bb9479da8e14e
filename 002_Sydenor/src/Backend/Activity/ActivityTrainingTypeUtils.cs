/*
 * Extension predicates that sort an ActivityTrainingType into race-like groups with a switch
 * expression; each value not listed maps to false.
 */
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity
{
    public static class ActivityTrainingTypeUtils
    {
        /// <summary>
        /// Counts GroupRide as race mode too, on top of the two types that IsRaceOrTimeTrialMode
        /// accepts.
        /// </summary>
        public static bool IsRaceMode(this ActivityTrainingType activityTrainingType)
        {
            return activityTrainingType switch
            {
                ActivityTrainingType.GroupRide => true,
                ActivityTrainingType.Race => true,
                ActivityTrainingType.RouteTimeTrial => true,
                _ => false
            };
        }

        public static bool IsRaceOrTimeTrialMode(this ActivityTrainingType activityTrainingType)
        {
            return activityTrainingType switch
            {
                ActivityTrainingType.Race => true,
                ActivityTrainingType.RouteTimeTrial => true,
                _ => false
            };
        }
    }
}
