/*
 * Base class for the summary screen models. Its constructor takes identity, title, local start
 * time, a translated training-type tag and career experience from the activity. It then builds the
 * stats, power-zone, heart-rate-zone, insights and optional laps sub-models. Heart-rate stats are
 * recalculated before any of these are built, so the sub-models see the cleaned figures.
 * Subclasses set EarnedCoins after this constructor runs, through its protected setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity.Summary.Model
{
	public abstract class ActivitySummaryViewModel
	{
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

		public Guid ActivityLocalId { get; }
		public Guid TrainingSessionId { get; }

		public IUserSnapshot UserSnapshot { get; }

		public string Title { get; }
		public DateTime StartTime { get; }

		public string TrainingTypeTag { get; }

		public int EarnedExperience { get; }
		public int EarnedCoins { get; protected set; }

		public RouteDetail Route { get; }
		public IReadOnlyList<PersonalRecordItem> AchievedRecords { get; }

		public ActivitySummaryStatsViewModel Stats { get; }
		public ActivitySummaryZonesViewModel PowerZones { get; }
		public ActivitySummaryZonesViewModel HeartRateZones { get; }
		public ActivitySummaryLapsViewModel Laps { get; }

		public ActivitySummaryInsightsViewModel Insights { get; }

		protected ActivitySummaryViewModel(ITrainingActivity activity,
			IEnumerable<CareerTrainingSession> sessions,
			RouteDetail route,
			IReadOnlyList<PersonalRecordItem> personalRecords,
			EventDetail eventDetail = null,
			WorkoutDetail workoutDetail = null)
		{
			ActivityLocalId = activity.LocalId;
			TrainingSessionId = activity.TrainingSessionId;
			UserSnapshot = activity.UserSnapshot;

			RecalculateHeartRateBuffer(activity);

			Title = activity.Title;
			// Stored as UTC on the activity and converted to the machine's local time for display.
			StartTime = activity.StartTimeUtc.ToLocalTime();

			TrainingTypeTag = GetTrainingTypeTag(activity);

			// Experience comes from the first career session whose activity id matches this
			// activity. With no sessions or no match it is 0 before rounding.
			var careerInfo = sessions?.FirstOrDefault(s => s.ActivityLocalId == activity.LocalId);
			var rawExperience = careerInfo?.Experience ?? 0;
			EarnedExperience = CareerHelper.RoundExperience(rawExperience);

			Stats = new ActivitySummaryStatsViewModel(activity);
			PowerZones = new ActivitySummaryPowerZonesViewModel(activity);
			HeartRateZones = new ActivitySummaryHeartRateZonesViewModel(activity);

			Insights = new ActivitySummaryInsightsViewModel(activity,
				route,
				eventDetail);

			// Laps stays null when there are no laps, so views must check it before use.
			if (activity.Laps != null && activity.Laps.Any())
			{
				// provide a summary if the activity contains laps
				Laps = new ActivitySummaryLapsViewModel(activity, workoutDetail);
			}

			Route = route;
			AchievedRecords = personalRecords;
		}

		private static void RecalculateHeartRateBuffer(ITrainingActivity activity)
		{
			// the HR data from the bike suddenly can change to 0
			// because it is not valid anymore, but we still need to display
			// the stats on the summary.
			// Therefore the data needs to be cleaned up so it does not impact hr stats etc.
			try
			{
				// The non-short-circuit | makes both lookups run so both out variables are
				// assigned. If either the heart-rate stats or the heart-rate samples are missing,
				// nothing is recalculated.
				if (!activity.TimeseriesStats.TryGetValue(SydenorAttribute.HeartRate, out var hrStats)
					| !activity.Timeseries.TryGetValue(SydenorAttribute.HeartRate, out var hrValues))
					return;

				hrStats.RecalculateStats(hrValues, false, true);
			}
			catch (Exception e)
			{
				// A failed recalculation is only logged, so the summary still builds using the
				// original stats.
				Log.Warn(e, "The HR buffer could not be recalculated! Err: {Err}", e.Message);
			}
		}

		private static string GetTrainingTypeTag(ITrainingActivity activity)
		{
			// Tutorial rides get the same Ride tag as Route. Any type not listed returns null.
			switch (activity.ActivityType)
			{
				case ActivityTrainingType.Workout:
				case ActivityTrainingType.PowerControlWorkout:
				case ActivityTrainingType.SlopeControlWorkout:
					return I18n.Get("ActivitySummaryTrainingTypeTagWorkout");
				case ActivityTrainingType.Route:
				case ActivityTrainingType.Tutorial:
					return I18n.Get("ActivitySummaryTrainingTypeTagRide");
				case ActivityTrainingType.Race:
					return I18n.Get("ActivitySummaryTrainingTypeTagRace");
				case ActivityTrainingType.GroupRide:
					return I18n.Get("ActivitySummaryTrainingTypeTagGroupRide");
				case ActivityTrainingType.WorkoutFtpTest:
					return I18n.Get("ActivitySummaryTrainingTypeTagFtpTest");
				default:
					return null;
			}
		}
	}
}
