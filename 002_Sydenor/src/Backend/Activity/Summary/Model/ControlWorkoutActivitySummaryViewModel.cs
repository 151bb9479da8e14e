/*
 * Builds a workout summary for control-mode rides that have no planned workout, by making a
 * placeholder workout from the recorded data. The static helper runs inside the base-constructor
 * call. It returns the workout, and through an out parameter the effort plot data, which is passed
 * on as the last base argument.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Workout.Model;
using ArApp.Bff.Model.Response;
using WorkoutSegment = ArApp.Bff.Model.Response.WorkoutSegment;

namespace Sydenor.Backend.Activity.Summary.Model
{
	public class ControlWorkoutActivitySummaryViewModel : WorkoutActivitySummaryViewModel
	{
		public ControlWorkoutActivitySummaryViewModel(ITrainingActivity activity, IEnumerable<CareerTrainingSession> sessions, RouteDetail route, IReadOnlyList<PersonalRecordItem> personalRecords)
			: base(activity, sessions, route, CreateDummyWorkoutForControlWorkoutMode(activity, out var plotData), personalRecords, plotData)
		{
		}

		private static WorkoutDetail CreateDummyWorkoutForControlWorkoutMode(ITrainingActivity activity, out WorkoutRunEffortData plotData)
		{
			activity.Timeseries.TryGetValue(SydenorAttribute.Power, out var powerBuffer);
			activity.Timeseries.TryGetValue(SydenorAttribute.HeartRate, out var heartBuffer);

			// A missing power or heart-rate series becomes an empty list, so the plot data always
			// holds both lists.
			var powerValues = powerBuffer?.ToList() ?? new List<double>();
			var heartValues = heartBuffer?.ToList() ?? new List<double>();

			plotData = new WorkoutRunEffortData(
				powerValues,
				heartValues,
				null);

			// Duration is the last sample index. For example, 3600 power samples give 3599, and no
			// samples give -1.
			var maximumSeconds = plotData.PowerSamples.Count - 1; // zero-based list of values
			
			// Id -1 and no intervals; only the duration is taken from the ride.
			var dummyWorkoutContractData = new WorkoutDetailContractData
			{
				Id = -1,
				Name = "Control Workout Dummy Workout",
				WorkoutType = WorkoutType.STANDARD,
				Duration = maximumSeconds,
				Intervals = new List<WorkoutSegment>()
			};

			return new WorkoutDetail(dummyWorkoutContractData, false);
		}
	}
}
