/*
 * Builds the "live_segment_activity" analytics event. The fluent With methods write parameters
 * into the inherited DataCollector and return the same instance, so calls can be chained. Init
 * stamps the version "2-0-0" on the collector after base initialisation. WithTrainingType only
 * sets a flag, and that flag gates sending. SendAsync forwards to the base only when the collector
 * holds more than two parameters and an allowed training type was set; otherwise it logs at debug
 * level and drops the event.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Analytics;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.LiveSegment
{
    [UsedImplicitly]
    public class LiveSegmentAnalyticsDataCollector : BaseGenericAnalyticsEventDataCollector
    {
        public const string SegmentsCountParamName = "segments_count";
        public const string CompletedSegmentsCount = "completed_segments_count";
        public const string StravaSubscriptionStatus = "strava_subscription_status";

        internal const string StravaConnectionStatusAnalyticFreeValue = "free";
        internal const string StravaConnectionStatusAnalyticPremiumValue = "premium";
        internal const string StravaConnectionStatusAnalyticNoneValue = "none";
        internal const string StravaConnectionStatusAnalyticUnknownValue = "unknown";

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Starts false, so an event built without WithTrainingType is never sent. Each call
        /// overwrites the flag, so the last training type given wins.
        /// </summary>
        private bool canBeSent = false;
        
        public override void Init(IAnalyticEventDataCollector eventDataCollector)
        {
            base.Init(eventDataCollector);
            eventDataCollector.WithVersion("2-0-0");
        }

        public LiveSegmentAnalyticsDataCollector WithSegmentsCount(int count)
        {
            DataCollector.WithParameterValue(SegmentsCountParamName, count);
            return this;
        }
        
        public LiveSegmentAnalyticsDataCollector WithCompletedCount(int count)
        {
            DataCollector.WithParameterValue(CompletedSegmentsCount, count);
            return this;
        }
        
        public LiveSegmentAnalyticsDataCollector WithStravaStatus(LiveSegmentConnectionType connectionType)
        {
            // Stores the mapped string rather than the enum. For example, Premium is sent as
            // "premium", and any value not listed in ConvertStatus is sent as "unknown".
            DataCollector.WithParameterValue(StravaSubscriptionStatus, ConvertStatus(connectionType));
            return this;
        }

        public LiveSegmentAnalyticsDataCollector WithTrainingType(AnalyticTrainingType tt)
        {
            canBeSent = IsAllowedTrainingType(tt);

            return this;
        }

        public static string ConvertStatus(LiveSegmentConnectionType status)
        {
            switch (status)
            {
                case LiveSegmentConnectionType.Common:
                    return StravaConnectionStatusAnalyticFreeValue;
                case LiveSegmentConnectionType.Premium:
                    return StravaConnectionStatusAnalyticPremiumValue;
                case LiveSegmentConnectionType.None:
                    return StravaConnectionStatusAnalyticNoneValue;
                default:
                    return StravaConnectionStatusAnalyticUnknownValue;
            }
        }

        public override string EventName
        {
            get
            {
                return "live_segment_activity";
            }
        }

        public override async Task SendAsync()
        {
            // Two or fewer parameters count as empty, so a collector holding exactly two
            // parameters is still dropped. Either failing condition only logs; no exception
            // reaches the caller.
            if (this.DataCollector.ParamsCount <= 2 || !this.canBeSent)
            {
                Log.Debug("Analytics event: {EventName} can not be sent, it is empty or its training type is not allowed",
                    "live_segment_activity");
            }
            else
            {
                await base.SendAsync();
            }
        }

        /// <summary>
        /// Only Training and TimeTrial pass; every other training type keeps the event from being
        /// sent.
        /// </summary>
        private static bool IsAllowedTrainingType(AnalyticTrainingType tt)
        {
            return tt == AnalyticTrainingType.Training ||
                   tt == AnalyticTrainingType.TimeTrial;
        }
    }
}
