/*
 * Event ride on a route whose start is tied to server time. Start refuses to run until the server
 * time sync has produced a sync time. On success it replaces the scheduled start with the current
 * server time and stores the delay in seconds as StartTimeOffset. That offset is pushed to every
 * rider present at start and to each rider added later; it feeds EventTime and is reported as
 * DelayedStart. Fly-by tracking stays off until the main rider passes 1050 m.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Newtonsoft.Json;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Common.Enums;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using PeldaRia.Trajectories;
using MPCommon.Messages;

namespace Sydenor.Backend.Training
{
    public abstract class EventTraining: RouteTraining, IMultiplayerEvent<RouteRider>
    {
        const double MinimalFlyByDistanceCheckInMeters = 1000;

        protected double StartTimeOffset { get; set; }

        public double EventTime
        {
            // Returns 0 while prepared. Otherwise it is the delay offset plus elapsed training
            // time minus the local correction, floored at 0: offset 12, correction 2 and Time 100
            // give 110.
            get => IsPrepared ? 0 : Math.Max(0, StartTimeOffset - LocalTimeCorrection + this.Time);
        }

        public double LocalTimeCorrection { get; set; } = 0;

        public abstract override MpRideMode GetRideMode();

        protected EventTraining(RouteRider rider, Guid trainingSessionId, RouteDetail route, DateTime startTimeUtc, int lapCount, ActivityTrainingType activityType)
            : base(rider, trainingSessionId, route, activityType)
        {
            StartTimeUtc = startTimeUtc;

            // A lapCount of zero or less keeps RouteTraining's default of one lap.
            if (lapCount > 0)
                SetMultiLap(lapCount);
        }

        public override bool Start()
        {
            // Captured before base.Start so the offset measures the delay from the scheduled
            // start; starting 45 s late gives 45.
            var previousStartTime = StartTimeUtc;
            // DateTime.MinValue means no sync has happened yet. The method starts a sync and
            // returns false, so the caller must call Start again.
            if (serverTimeSync.SynchronizationDateTimeUtc == DateTime.MinValue)
            {
                Log.Once(this)?.Error("Cannot start training without NTP sync, trying to synchronize");
                serverTimeSync.StartServerTimeSynchronization(false);
                return false;
            }

            var result = base.Start();
            if (result)
            {
                StartTimeUtc = serverTimeSync.ServerTimeUtc;
                StartTimeOffset = (StartTimeUtc - previousStartTime).TotalSeconds;
                foreach (var rider in AllRiders)
                {
                    rider.StartTimeOffset = StartTimeOffset;
                }
            }

            return result;
        }

        protected override void AddRider(IRouteRider rider)
        {
            base.AddRider(rider);
            // Runs after base.AddRider, so riders added after the start get the same offset.
            rider.StartTimeOffset = StartTimeOffset;
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var analyticsData = base.GetAnalyticsData();
            analyticsData.DelayedStart = StartTimeOffset;
            return analyticsData;
        }

        protected override void UpdateFlyByRider(NetRider netRider, double updateTime, double minFlyByDistance, double maxFlyByDistance)
        {
            // The window start is the main distance minus 50 m, so tracking begins only at 1050 m
            // or more.
            if (minFlyByDistance < MinimalFlyByDistanceCheckInMeters)
                return;

            base.UpdateFlyByRider(netRider, updateTime, minFlyByDistance, maxFlyByDistance);
        }

        static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
