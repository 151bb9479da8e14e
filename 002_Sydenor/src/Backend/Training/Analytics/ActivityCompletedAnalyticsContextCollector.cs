/*
 * Fills the analytics context that Init attaches to activity_completed, tutorial_ride_completed
 * and the video, performance and network events, at version 1-0-1. Each With method writes one or
 * more named parameters through DataCollector and returns the same instance, so calls chain and
 * the caller finishes with Register. WithAnalyticData, WithWarmUp and WithCoolDown each set a
 * phase plus a fixed set of parameters for one kind of training. The caller then adds video, power
 * and connection values. Doubles pass through Round, which keeps four decimal places.
 */
using System;
using JetBrains.Annotations;
using MPCommon.Messages;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.Route;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;
using Math = System.Math;

namespace Sydenor.Backend.Training.Analytics
{
	[UsedImplicitly]
	public class ActivityCompletedAnalyticsContextCollector : BaseGenericAnalyticsContextDataCollector
	{
		public override string ContextName => "activity_completed_context";

		public override void Init(IAnalyticContextDataCollector contextDataCollector)
		{
			base.Init(contextDataCollector);

			DataCollector
				.WithApplyFor("activity_completed")
				.WithApplyFor("tutorial_ride_completed")
				.WithApplyFor("activity_video_performance")
				.WithApplyFor("activity_performance")
				.WithApplyFor("activity_network_event")
				.WithVersion("1-0-1");
		}

		public ActivityCompletedAnalyticsContextCollector WithAnalyticData(IAnalyticTraining training)
		{
			var analyticsData = training.GetAnalyticsData();
			// Drafting, pin teleport and mp_limitation get defaults here.
			// ConnectionLimitationStatus.None becomes an empty string through
			// ToContextAnalyticsValue. Route callers can pass real values for these keys
			// afterwards.
			return WithPhase(ActivityPhase.Normal)
				.WithElapsedTime(analyticsData.Time)
				.WithMovingTime(training.MovingTime)
				.WithRealityLevel(analyticsData.RealityLevel)
				.WithRouteCompletion(analyticsData.GetCompletePercent())
				.WithGhostRiderCount(analyticsData.GhostRiderCount)
				.WithPacePartnerSettings(analyticsData.PacePartnerSettings)
				.WithVirtualRidersCount(analyticsData.VirtualRiderCount)
				.WithDrafting(false)
				.WithPinTeleportUsed(false)
				.WithMpLimitation(ConnectionLimitationStatus.None);
		}

		public ActivityCompletedAnalyticsContextCollector WithWarmUp(WarmupTraining warmUp)
		{
			// Warm-up sets reality level, route completion and rider counts to zero and skips pace
			// partner settings. mp_limitation is left to the caller.
			return WithPhase(ActivityPhase.Warmup)
				.WithDrafting(false)
				.WithElapsedTime(warmUp.Time)
				.WithMovingTime(warmUp.MovingTime)
				.WithRealityLevel(0)
				.WithRouteCompletion(0)
				.WithGhostRiderCount(0)
				.WithVirtualRidersCount(0)
				.WithPinTeleportUsed(false);
		}

		public ActivityCompletedAnalyticsContextCollector WithCoolDown(CooldownTraining cooldown)
		{
			return WithPhase(ActivityPhase.Cooldown)
				.WithDrafting(false)
				.WithElapsedTime(cooldown.Time)
				.WithMovingTime(cooldown.MovingTime)
				.WithRealityLevel(0)
				.WithRouteCompletion(0)
				.WithGhostRiderCount(0)
				.WithVirtualRidersCount(0)
				.WithPinTeleportUsed(false);
		}

		/// <summary>
		/// Maps the enum to its wire string with Convert, then writes it through the private string
		/// overload.
		/// </summary>
		public ActivityCompletedAnalyticsContextCollector WithPhase(ActivityPhase phase) => WithPhase(Convert(phase));

		public ActivityCompletedAnalyticsContextCollector WithElapsedTime(double elapsedTime)
		{
			DataCollector.WithParameterValue("elapsed_time_seconds", Round(elapsedTime));
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithMovingTime(double movingTime)
		{
			DataCollector.WithParameterValue("moving_time_seconds", Round(movingTime));
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithRouteCompletion(double? percent)
		{
			// A null percent leaves route_completion unset. GetCompletePercent returns 0 to 100,
			// so dividing by 100 gives a fraction: 73.456 becomes 0.73456, which rounds to 0.7346.
			// Math.Min caps the result at 1.
			if (percent.HasValue)
			{
				double value = percent.GetValueOrDefault();
				DataCollector.WithParameterValue("route_completion", Math.Min(Round(value / 100), 1));
			}

			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithPowerAvailability(double powerAvailability)
		{
			// The ratio is rounded to four places and capped at 1, so 1.25 is sent as 1 and values
			// below 1 pass unchanged.
			DataCollector.WithParameterValue("power_availability", Math.Min(Round(powerAvailability), 1));
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithVideoDisplay(bool videoDisplay)
		{
			DataCollector.WithParameterValue("video_displayed", videoDisplay);
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithDrafting(bool drafting)
		{
			DataCollector.WithParameterValue("drafting", drafting);
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithGhostRiderCount(int count)
		{
			DataCollector.WithParameterValue("ghost_riders_count", count);
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithPacePartnerSettings(AnalyticPacePartnerSettings settings)
		{
			// Nothing is written when settings or its power array is null, so the parameter is
			// absent rather than empty.
			if (settings?.PaceRidersPower == null)
			{
				return this;
			}

			// Settings are sent as a JSON string whose array is named pace_riders_power.
			// Serialization uses the options from GetMutableCopy plus a DecimalConverter for the
			// decimal values.
			var options = JsonOptionsProvider.GetMutableCopy();
			options.Converters.Add(new DecimalConverter());
			DataCollector.WithParameterValue("pace_partner_settings", JsonUtils.ToJSON(settings, options));

			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithVirtualRidersCount(int count)
		{
			DataCollector.WithParameterValue("virtual_riders_count", count);
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithRealityLevel(double level)
		{
			DataCollector.WithParameterValue("reality_level", Round(level));
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithPinTeleportUsed(bool used)
		{
			DataCollector.WithParameterValue("pin_teleport_used", used);
			return this;
		}

		private ActivityCompletedAnalyticsContextCollector WithPhase(string phase)
		{
			DataCollector.WithParameterValue("phase", phase);
			return this;
		}

		public ActivityCompletedAnalyticsContextCollector WithMpLimitation(ConnectionLimitationStatus status)
		{
			return WithMpLimitation(status.ToContextAnalyticsValue());
		}

		private ActivityCompletedAnalyticsContextCollector WithMpLimitation(string limit)
		{
			DataCollector.WithParameterValue("mp_limitation", limit);
			return this;
		}

		/// <summary>
		/// Warmup and Cooldown get their own strings; Normal and any other value fall to
		/// "activity".
		/// </summary>
		private static string Convert(ActivityPhase phase)
		{
			switch (phase)
			{
				case ActivityPhase.Warmup:
					return "warm_up";

				case ActivityPhase.Cooldown:
					return "cool_down";

				default:
					return "activity";
			}
		}

		/// <summary>
		/// Keeps four decimal places, for example 12.345678 becomes 12.3457.
		/// </summary>
		private static double Round(double value) => Math.Round(value, 4);
	}
}
