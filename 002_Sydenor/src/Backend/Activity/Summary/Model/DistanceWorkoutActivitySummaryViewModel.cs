/*
 * Builds the summary view model for a distance workout activity. It passes every input unchanged
 * to the base workout summary, then sets EarnedCoins from how far the activity was completed.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Workout.Model;


namespace Sydenor.Backend.Activity.Summary.Model
{
    public class DistanceWorkoutActivitySummaryViewModel:WorkoutActivitySummaryViewModel
    {
        public DistanceWorkoutActivitySummaryViewModel(
            ITrainingActivity activity,
            IEnumerable<CareerTrainingSession> sessions,
            RouteDetail route,
            WorkoutDetail workout,
            IReadOnlyList<PersonalRecordItem> personalRecords, 
            WorkoutRunEffortData workoutEffort = null) : base(
            activity,
            sessions,
            route,
            workout,
            personalRecords,
            workoutEffort)
        {
            // A null completion percentage becomes the type's default of zero, so no coins are
            // earned.
            var completionPercentage =
                activity.CompletionPercentage.GetValueOrDefault();
            
            // Coins are granted only when completion is within 0.01 of 1. For example, 0.995 earns
            // the workout's CoinsForCompletion, while 0.98 earns 0. The tolerance absorbs float
            // rounding near full completion.
            this.EarnedCoins = Math.Abs(completionPercentage - 1f) < 0.01f
                ? this.Workout.CoinsForCompletion
                : 0;
        }
    }
}
