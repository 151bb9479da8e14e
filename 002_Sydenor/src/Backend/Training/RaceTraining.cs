/*
 * Race form of the event ride, built from an EventRaceDetail whose start time and lap count are
 * passed to EventTraining. It adds the event id to analytics, logs each start attempt, and reports
 * the race ride mode.
 */
using System;
using Newtonsoft.Json;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using MPCommon.Messages;

namespace Sydenor.Backend.Training
{
    public class RaceTraining: EventTraining
    {
        static readonly ILogger Log = SydenorLogger.GetLogger();

        public RaceTraining(RouteRider rider, Guid trainingSessionId, RouteDetail route, EventRaceDetail eventData)
            : base(rider, trainingSessionId, route, eventData.StartTimeUtc, eventData.Laps, ActivityTrainingType.Race)
        {
            OnlineRace = eventData;
        }

        public EventRaceDetail OnlineRace { get; }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var analyticsData = base.GetAnalyticsData();
            analyticsData.EventId = OnlineRace?.Id;
            return analyticsData;
        }

        public override bool Start()
        {
            var result = base.Start();

            // Logged whether or not the start succeeded. After a failed start, StartTimeUtc and
            // StartTimeOffset still hold their earlier values.
            Log.Info("User try to start race [EventId: {EventId}, localStartUtc: {LocalStartUtc}, with GunTimeOffset: {GunTimeOffset}]",
                OnlineRace?.Id, StartTimeUtc, StartTimeOffset);

            return result;
        }

        public override MpRideMode GetRideMode() => MpRideMode.Race;
    }
}
