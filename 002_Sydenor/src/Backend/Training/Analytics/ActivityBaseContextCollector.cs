using System;
using JetBrains.Annotations;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Training.Analytics
{
	/// <summary>
	/// What was asked to ride and when; registered as an activity starts and sent with the events
	/// of that activity.
	/// </summary>
	[UsedImplicitly]
	public class ActivityBaseContextCollector : BaseGenericAnalyticsContextDataCollector
	{
		public override string ContextName => "activity_base_context";

		public override void Init(IAnalyticContextDataCollector contextDataCollector)
		{
			base.Init(contextDataCollector);

			DataCollector
				.WithApplyFor("activity_start_requested")
				.WithApplyFor("tutorial_ride_started")
				.WithApplyFor("activity_completed")
				.WithApplyFor("tutorial_ride_completed")
				.WithApplyFor("activity_video_performance")
				.WithApplyFor("activity_performance")
				.WithApplyFor("activity_network_event");
		}

		public ActivityBaseContextCollector WithStartUtc(DateTime startUtc)
		{
			DataCollector.WithParameterValue("start_utc", startUtc);
			return this;
		}

		public ActivityBaseContextCollector WithHourOffset(int hourOffset)
		{
			DataCollector.WithParameterValue("hour_offset", hourOffset);
			return this;
		}

		/// <summary>
		/// Ids that are not set (0 or no event) are left out.
		/// </summary>
		public ActivityBaseContextCollector WithSettings(TrainingPrepareSettingsData settings)
		{
			if (settings.RouteId != 0)
				DataCollector.WithParameterValue(TrainingAnalyticsConstants.RouteIdParamName, settings.RouteId);
			if (settings.WorkoutId != 0)
				DataCollector.WithParameterValue(TrainingAnalyticsConstants.WorkoutIdParamName, settings.WorkoutId);
			if (!string.IsNullOrEmpty(settings.EventSessionId))
				DataCollector.WithParameterValue(TrainingAnalyticsConstants.EventIdParamName, settings.EventSessionId);
			DataCollector.WithParameterValue(TrainingAnalyticsConstants.StartedFromTutorialParamName, settings.Tutorial);
			return this;
		}

		/// <summary>
		/// Whether a power device was ready when the ride was asked for.
		/// </summary>
		public ActivityBaseContextCollector WithPowerSource(bool deviceReady)
		{
			DataCollector.WithParameterValue("power_source", deviceReady ? "device" : "none");
			return this;
		}
	}
}
