/*
 * Turns server workout data into a new list of overviews, one per item and in the same order; a
 * null input yields an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Workout.Model
{
    public static class WorkoutOverviewExtensions
    {
        public static List<WorkoutOverview> ToOverviewsList(this IEnumerable<WorkoutContractData> workouts)
        {
            return workouts?.Select(w => new WorkoutOverview(w)).ToList() ?? new List<WorkoutOverview>();
        }
    }
}
