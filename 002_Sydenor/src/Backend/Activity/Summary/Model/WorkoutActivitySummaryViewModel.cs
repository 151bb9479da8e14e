/*
 * Summary model for workout rides. It carries the workout definition, optional effort plot data
 * and, when an FTP test has a result, an FTP test view, and it decides the coins earned.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class WorkoutActivitySummaryViewModel : ActivitySummaryViewModel
    {
        public WorkoutDetail Workout { get; }
        public WorkoutRunEffortData WorkoutEffort { get; }
        public ActivitySummaryFtpTestViewModel FtpTestResult { get; }

        public WorkoutActivitySummaryViewModel(ITrainingActivity activity, 
            IEnumerable<CareerTrainingSession> sessions, 
            RouteDetail route,
            WorkoutDetail workout,
            IReadOnlyList<PersonalRecordItem> personalRecords,
            WorkoutRunEffortData workoutEffort = default) 
            : base(activity, sessions, route, personalRecords, workoutDetail: workout)
        {
            Workout = workout;
            WorkoutEffort = workoutEffort;

            // FTP tests with a result earn coins only when the test is completed. Other workouts,
            // and FTP tests without a result, earn coins once moving time reaches the workout
            // duration. Otherwise EarnedCoins keeps its default of 0.
            if (Workout.IsFtpTest && activity.FtpTestResult != null)
            {
                // Uses the FTP stored in the user snapshot alongside the recorded test result.
                FtpTestResult = new ActivitySummaryFtpTestViewModel(activity.FtpTestResult, activity.UserSnapshot.Ftp);
                
                if (FtpTestResult.IsCompleted)
                {
                    EarnedCoins = Workout.CoinsForCompletion;
                }
            }
            else if (activity.MovingTimeInSeconds >= Workout.Duration)
            {
                EarnedCoins = Workout.CoinsForCompletion;
            }
        }
    }
}
