/*
 * Lets a free-style activity reuse the workout summary view model by building a placeholder
 * WorkoutDetail from the activity before the base constructor runs. The placeholder has no
 * intervals, and its duration comes from the recorded power samples.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Workout.Activity.Chart;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class FreeStyleWorkoutActivitySummaryViewModel : WorkoutActivitySummaryViewModel
    {
        /// <summary>
        /// The static helper is called inside the base call because a constructor cannot run
        /// statements before base; its plot data output is discarded.
        /// </summary>
        public FreeStyleWorkoutActivitySummaryViewModel(ITrainingActivity activity, IEnumerable<CareerTrainingSession> sessions,
            RouteDetail route, IReadOnlyList<PersonalRecordItem> personalRecords)
            : base(activity, sessions, route, CreateDummyWorkoutForFreeStyleMode(activity, out _), personalRecords)
        {
        }

        private static WorkoutDetail CreateDummyWorkoutForFreeStyleMode(ITrainingActivity activity, out WorkoutEffortPlotData plotData)
        {
            activity.Timeseries.TryGetValue(SydenorAttribute.Power, out var timeseriesValue);
            var session = activity.UserSnapshot;
            plotData = new WorkoutEffortPlotData
            {
                Ftp = session.Ftp,
                Weight = session.WeightInKg,
                PowerSamples = timeseriesValue?.ToList() ?? new()
            };

            // Duration is the sample count minus one, e.g. 3601 power samples give 3600; with no
            // power series the list is empty and the duration is -1.
            var timeLength = plotData.PowerSamples.Count - 1;

            var workoutModel = new WorkoutDetailContractData
            {
                Id = -1,
                Name = "Freestyle Workout Dummy Workout",
                WorkoutType = WorkoutType.FreeRide,
                Duration = timeLength,
                DurationType = DurationContractType.EndEnd,
                Intervals = new()
            };

            return new WorkoutDetail(workoutModel, false, null);
        }
    }
}
