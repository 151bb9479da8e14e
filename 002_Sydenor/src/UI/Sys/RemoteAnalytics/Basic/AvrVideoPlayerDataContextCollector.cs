/*
 * Fills the "video_player_context" analytics context with video playback counters and durations.
 * Init ties the context to the "activity_video_performance" event at version "2-0-0". Each With
 * method writes one named parameter to DataCollector and returns the same instance so calls can be
 * chained. Register passes on to the base registration only when at least one parameter has been
 * written.
 */
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;

using JetBrains.Annotations;


namespace Sydenor.UI.Sys.RemoteAnalytics.Basic
{
    /// <summary>
    /// The attribute tells JetBrains code analysis that the type is used without a direct
    /// reference, so the absence of a visible call site is expected.
    /// </summary>
    [UsedImplicitly]
    public class AvrVideoPlayerDataContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "video_player_context";
        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);

            DataCollector.WithApplyFor("activity_video_performance")
                .WithVersion("2-0-0");
        }

        /// <summary>
        /// Counters are written as int and times as double, exactly as passed in, with no range or
        /// sign check.
        /// </summary>
        public AvrVideoPlayerDataContextCollector WithChangeQualityReceiveFrameFailedCount(int count)
        {
            DataCollector.WithParameterValue("change_quality_receive_frame_failed_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithChangeQualitySendPacketFailedCount(int count)
        {
            DataCollector.WithParameterValue("change_quality_send_packet_failed_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithChangeQualityReadFrameFailedCount(int count)
        {
            DataCollector.WithParameterValue("change_quality_read_frame_failed_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithIncreaseQualityPacketLoadingSpeedFailedCount(int count)
        {
            DataCollector.WithParameterValue("increase_quality_packet_loading_speed_failed_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithIncreaseQualityPacketCountFailedCount(int count)
        {
            DataCollector.WithParameterValue("increase_quality_packet_count_failed_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithTrackSwitchCount(int count)
        {
            DataCollector.WithParameterValue("track_switch_count", count);
            return this;
        }

        /// <summary>
        /// Always writes all four quality durations by index: {12.5, 3.0} gives 12.5, 3.0, 0 and 0,
        /// a null array gives four zeros, and entries past index 3 are dropped.
        /// </summary>
        public AvrVideoPlayerDataContextCollector WithPlaybackTimes(double[] times)
        {
            // Local helper that turns a null array or an index past the end into 0 instead of
            // throwing.
            double GetTime(int index)
            {
                if (times == null)
                    return 0;
                if (index >= times.Length)
                    return 0;
                return times[index];
            }

            DataCollector.WithParameterValue("video_quality_0_duration", GetTime(0));
            DataCollector.WithParameterValue("video_quality_1_duration", GetTime(1));
            DataCollector.WithParameterValue("video_quality_2_duration", GetTime(2));
            DataCollector.WithParameterValue("video_quality_3_duration", GetTime(3));
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithRenderFrameCount(int count)
        {
            DataCollector.WithParameterValue("render_frame_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithDecodeFrameCount(int count)
        {
            DataCollector.WithParameterValue("decode_frame_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithLoadPacketCount(int count)
        {
            DataCollector.WithParameterValue("load_packet_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithReadPacketTimeouts(int count)
        {
            DataCollector.WithParameterValue("read_packet_timeouts", count);
            return this;
        }

        /// <summary>
        /// Written under its own key, separate from the buffering_time and buffering_count keys
        /// below.
        /// </summary>
        public AvrVideoPlayerDataContextCollector WithBuffering1STime(double time)
        {
            DataCollector.WithParameterValue("buffering1s_time", time);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithBuffering1SCount(int count)
        {
            DataCollector.WithParameterValue("buffering1s_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithBufferingTime(double time)
        {
            DataCollector.WithParameterValue("buffering_time", time);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithBufferingCount(int count)
        {
            DataCollector.WithParameterValue("buffering_count", count);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithSeekCount(int count)
        {
            DataCollector.WithParameterValue("seek_count", count);
            return this;
        }

        /// <summary>
        /// A single total, distinct from the per-quality durations that WithPlaybackTimes writes.
        /// </summary>
        public AvrVideoPlayerDataContextCollector WithPlaybackTime(double time)
        {
            DataCollector.WithParameterValue("playback_time", time);
            return this;
        }

        public AvrVideoPlayerDataContextCollector WithTrackCount(int count)
        {
            DataCollector.WithParameterValue("track_count", count);
            return this;
        }
        
        /// <summary>
        /// With no parameters written the base registration is skipped, so the With calls need to
        /// come before this one.
        /// </summary>
        public override void Register()
        {
            if(DataCollector.HasParams)
                base.Register();
        }
    }
}
