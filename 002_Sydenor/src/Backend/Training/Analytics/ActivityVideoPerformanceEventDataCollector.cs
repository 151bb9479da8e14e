/*
 * Builds the activity_video_performance event: each With method writes one video playback value
 * through DataCollector and returns the same instance for chaining. WithMonitoringData copies a
 * whole VideoPerformanceData in one chain, and WithTrainingSessionId tags the event with the
 * session id. SendAsync sends only when some parameter was written. No version is set here, unlike
 * the performance collector.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using PeldaRia.Analytics.Model;
using PeldaRia.Analytics.Common;

namespace Sydenor.Backend.Training.Analytics
{
	[UsedImplicitly]
	public class ActivityVideoPerformanceEventDataCollector : BaseGenericAnalyticsEventDataCollector
	{
		public override string EventName => "activity_video_performance";

		public ActivityVideoPerformanceEventDataCollector WithHwAccelerationDisabled(bool disabled)
		{
			DataCollector.WithParameterValue("hw_acceleration_disabled", disabled);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoIsDownloaded(bool downloaded)
		{
			DataCollector.WithParameterValue("video_is_downloaded", downloaded);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoFailedLoading(bool failed)
		{
			DataCollector.WithParameterValue("video_failed_loading", failed);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithDuration(double duration)
		{
			// The value is sent unrounded, as given. WithMonitoringData passes
			// TimeSpan.TotalSeconds, so 1 minute 30.5 seconds becomes 90.5.
			DataCollector.WithParameterValue("duration_second", duration);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoPlayerName(string name)
		{
			DataCollector.WithParameterValue("video_player_name", name);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoStart(double startSecond)
		{
			// WithMonitoringData fills video_start_second from the total seconds of the VideoLoad
			// time span.
			DataCollector.WithParameterValue("video_start_second", startSecond);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoDelayedCount(int count)
		{
			DataCollector.WithParameterValue("video_delayed_count", count);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoUniqueDelayedCount(int count)
		{
			DataCollector.WithParameterValue("video_unique_delayed_count", count);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoUniqueDelayedCachedCount(int count)
		{
			DataCollector.WithParameterValue("video_unique_delayed_cached_count", count);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoDelayedCachedCount(int count)
		{
			DataCollector.WithParameterValue("video_delayed_cached_count", count);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithVideoUniqueFreezedCount(int count)
		{
			DataCollector.WithParameterValue("video_unique_freezed_count", count);
			return this;
		}

		public ActivityVideoPerformanceEventDataCollector WithMonitoringData(VideoPerformanceData data)
		{
			// data must be non-null. All ten of its values are copied, with the two TimeSpans
			// converted to total seconds. video_player_name is not set here and needs its own
			// call.
			return WithDuration(data.Duration.TotalSeconds)
				.WithVideoStart(data.VideoLoad.TotalSeconds)
				.WithVideoDelayedCount(data.VideoDelayedCount)
				.WithVideoUniqueFreezedCount(data.VideoUniqueFreezedCount)
				.WithVideoFailedLoading(data.VideoFailedLoading)
				.WithVideoIsDownloaded(data.VideoIsDownloaded)
				.WithHwAccelerationDisabled(data.HwAccelerationDisabled)
				.WithVideoDelayedCachedCount(data.VideoDelayedCachedCount)
				.WithVideoUniqueDelayedCachedCount(data.VideoUniqueDelayedCachedCount)
				.WithVideoUniqueDelayedCount(data.VideoUniqueDelayedCount);
		}

		public ActivityVideoPerformanceEventDataCollector WithTrainingSessionId(Guid trainingSessionId)
		{
			DataCollector.WithUniqueId(trainingSessionId.ToString());
			return this;
		}

		public override async Task SendAsync()
		{
			// An event with no parameters is skipped instead of being sent empty.
			if (DataCollector.HasParams)
			{
				await base.SendAsync();
			}
		}
	}
}
