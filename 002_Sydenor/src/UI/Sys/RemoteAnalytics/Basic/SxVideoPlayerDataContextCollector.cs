/*
 * Collects SXPlayer playback counters and timings as named context parameters, and targets them at
 * "activity_video_performance". Each With method writes one fixed key and returns this, so calls
 * can be chained as the performance manager does. Register forwards to the base only when at least
 * one parameter has been set.
 */
using JetBrains.Annotations;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;

namespace Sydenor.UI.Sys.RemoteAnalytics.Basic
{
    [UsedImplicitly]
    public class SxVideoPlayerDataContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "video_player_context";

        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);
            // Init calls base.Init before tagging, so the tag is set on the DataCollector as it
            // stands after base initialisation.
            DataCollector.WithApplyFor("activity_video_performance");
        }

        public SxVideoPlayerDataContextCollector WithReadPacketTimeouts(int times)
        {
            DataCollector.WithParameterValue("read_packet_timeouts", times);
            return this;
        }

        /// <summary>
        /// The performance manager fills this and WithBuffering1SCount from the BufferingFrom1ToInf
        /// statistics.
        /// </summary>
        public SxVideoPlayerDataContextCollector WithBuffering1STime(double time)
        {
            DataCollector.WithParameterValue("buffering1s_time", time);
            return this;
        }

        public SxVideoPlayerDataContextCollector WithBuffering1SCount(int count)
        {
            DataCollector.WithParameterValue("buffering1s_count", count);
            return this;
        }

        public SxVideoPlayerDataContextCollector WithBufferingTime(double time)
        {
            DataCollector.WithParameterValue("buffering_time", time);
            return this;
        }

        public SxVideoPlayerDataContextCollector WithBufferingCount(int count)
        {
            DataCollector.WithParameterValue("buffering_count", count);
            return this;
        }

        public SxVideoPlayerDataContextCollector WithSeekCount(int count)
        {
            DataCollector.WithParameterValue("seek_count", count);
            return this;
        }

        public override void Register()
        {
            // If no parameters were set, nothing is registered, so this context is never
            // registered empty.
            if (DataCollector.HasParams)
            {
                base.Register();
            }
        }
    }
}
