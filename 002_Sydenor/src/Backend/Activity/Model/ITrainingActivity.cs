/*
 * Defines the contract for a recorded training activity that the summary models read. It covers
 * identity, device, activity type, effort figures, route and workout links, timing and distance,
 * pauses, laps and nearby riders. Each recorded attribute has a sample series and a matching stats
 * entry. Only pedalling experience, workout type, the recovery flag and teleport usages can be
 * set; every other member is read-only. A small companion class pairs a route segment with the
 * time spent on it.
 */
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Sydenor.Backend.User;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.Activity.Model
{
    public interface ITrainingActivity
    {
        Guid LocalId { get; }

        Guid TrainingSessionId { get; }

        string ApplicationVersion { get; }
        
        string DeviceId { get; }

        string Title { get; }

        ActivityPhase ActivityPhase { get; }

        ActivityTrainingType ActivityType { get; }

        double NormalizedPower { get; }

        double PedallingExperience { get; set; }

        double TrainingStressScore { get; }

        double IntensityFactor { get; }

        double BurnedKCal { get; }

        bool DraftingAllowed { get; }

        string BikeFrameId { get; }

        string BikeWheelSetId { get; }

        int RouteId { get; }

        int? WorkoutId { get; }

        List<RouteSegmentsSummaries> RouteSegments { get; }

        ActivityWorkoutFtpTestResultData FtpTestResult { get; }

        ValvoLiaAthlete ValvoLiaAthlete { get; }

        /// <summary>
        /// Serialized under the name workoutType, and read and written as a string rather than a
        /// number through the enum converter.
        /// </summary>
        [JsonPropertyName("workoutType")]
        [JsonConverter(typeof(StringToEnumConverter<WorkoutType>))]
        WorkoutType WorkoutType { get; set; }

        bool RecoveredActivityAfterError { get; set; }

        string EventId { get; }

        string EventSessionId { get; }

        DateTime StartTimeUtc { get; }

        double ElapsedTimeInSeconds { get; }

        double MovingTimeInSeconds { get; }

        int? RouteEstimatedTimeInSeconds { get; }

        double? FinishTimeSeconds { get; }

        double ElapsedDistanceInMeters { get; }

        double? CompletionPercentage { get; }

        double ElevationGainInMetres { get; }

        IUserSnapshot UserSnapshot { get; }

        double? LastRoutePositionMeters { get; }

        IReadOnlyList<Pause> Pauses { get; }

        IReadOnlyList<Lap> Laps { get; }

        IReadOnlyList<FlyByRiderInfo> FlyByRiders { get; }

        ISensorSetSnapshot SensorSetSnapshot { get; }

        bool RealityLevelModified { get; }

        bool RouteDistanceModified { get; }

        double? GroupRidePowerSavingPercentage { get; }

        bool UsedDeviceSimulator { get; }
        
        /// <summary>
        /// Raw samples per attribute, keyed like TimeseriesStats; the summary models look up the
        /// same key in both dictionaries.
        /// </summary>
        IReadOnlyDictionary<SydenorAttribute, IReadOnlyList<double>> Timeseries { get; }

        IReadOnlyDictionary<SydenorAttribute, ITimeseriesStats> TimeseriesStats { get; }

        List<ActivityTeleportUsageData> TeleportUsages { get; set; }

        /// <summary>
        /// True for the four workout types, or for a Route activity that has a workout id. Because
        /// &amp;&amp; binds tighter than ||, a Route with WorkoutId 12 counts as a workout, while a
        /// Route with a null id does not.
        /// </summary>
        public bool IsWorkout =>
            ActivityType is ActivityTrainingType.Workout or ActivityTrainingType.WorkoutFtpTest
                or ActivityTrainingType.PowerControlWorkout or ActivityTrainingType.SlopeControlWorkout ||
            ActivityType is ActivityTrainingType.Route && WorkoutId.HasValue;
    }

    public class RouteSegmentsSummaries
    {
        public string SegmentId { get; set; }

        public double ElapsedTimeSeconds { get; set; }
    }
}
