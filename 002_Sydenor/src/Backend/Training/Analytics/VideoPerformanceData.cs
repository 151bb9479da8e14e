/*
 * Holds one activity's video playback measurements, which WithMonitoringData copies into the video
 * performance event.
 */
using System;

namespace Sydenor.Backend.Training.Analytics
{
	public class VideoPerformanceData
	{
		public TimeSpan Duration { get; set; }
		public TimeSpan VideoLoad { get; set; }
		public int VideoDelayedCount { get; set; }
		public int VideoUniqueFreezedCount { get; set; }
		public bool VideoFailedLoading { get; set; }
		public bool VideoIsDownloaded { get; set; }
		public bool HwAccelerationDisabled { get; set; }
		public int VideoDelayedCachedCount { get; set; }
		public int VideoUniqueDelayedCachedCount { get; set; }
		public int VideoUniqueDelayedCount { get; set; }
	}
}
