/*
 * Builds the activity record for a finished training session. CreateActivity picks a per-type
 * builder from the training's runtime type. Each builder first calls CreateActivityInternal, which
 * validates the training and its main rider and copies the fields shared by all types. The builder
 * then fills in type-specific data through the Set helpers. Validation failures are thrown as
 * exceptions, so callers get either a complete activity or none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Configurations;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Activity
{
    public class TrainingActivityFactory : ITrainingActivityFactory
    {
        /// <summary>
        /// Mutable private implementation, handed out only as ITrainingActivity. Its public setters
        /// let the builders fill fields in several steps after the shared ones are set.
        /// </summary>
        private class TrainingActivityImpl : ITrainingActivity
        {
            public Guid LocalId { get; set; }

            public Guid TrainingSessionId { get; set; }

            public string ApplicationVersion { get; set; }

            public string DeviceId { get; set; }

            public string Title { get; set; }

            public TrainingState TrainingState { get; set; }

            public ActivityPhase ActivityPhase { get; set; }

            public ActivityTrainingType ActivityType { get; set; }

            public double NormalizedPower { get; set; }

            public double PedallingExperience { get; set; }

            public double TrainingStressScore { get; set; }

            public double IntensityFactor { get; set; }

            public double BurnedKCal { get; set; }

            public bool DraftingAllowed { get; set; }

            public string BikeFrameId { get; set; }

            public string BikeWheelSetId { get; set; }

            public int RouteId { get; set; }

            public int? WorkoutId { get; set; }

            public List<RouteSegmentsSummaries> RouteSegments { get; set; }

            public ActivityWorkoutFtpTestResultData FtpTestResult { get; set; }

            public ValvoLiaAthlete ValvoLiaAthlete { get; set; }

            public WorkoutType WorkoutType { get; set; }

            public bool RecoveredActivityAfterError { get; set; }

            public string EventId { get; set; }

            public string EventSessionId { get; set; }

            public DateTime StartTimeUtc { get; set; }

            public double ElapsedTimeInSeconds { get; set; }

            public double MovingTimeInSeconds { get; set; }

            public int? RouteEstimatedTimeInSeconds { get; set; }

            public double? FinishTimeSeconds { get; set; }

            public double ElapsedDistanceInMeters { get; set; }

            public double? CompletionPercentage { get; set; }

            public double ElevationGainInMetres { get; set; }

            public IUserSnapshot UserSnapshot { get; set; }

            public IReadOnlyDictionary<SydenorAttribute, IReadOnlyList<double>> Timeseries { get; set; }

            public IReadOnlyDictionary<SydenorAttribute, ITimeseriesStats> TimeseriesStats { get; set; }

            public List<ActivityTeleportUsageData> TeleportUsages { get; set; }

            public double? LastRoutePositionMeters { get; set; }

            public IReadOnlyList<Pause> Pauses { get; set; }

            public IReadOnlyList<Lap> Laps { get; set; }

            public IReadOnlyList<FlyByRiderInfo> FlyByRiders { get; set; }

            public ISensorSetSnapshot SensorSetSnapshot { get; set; }

            public bool RealityLevelModified { get; set; }

            public bool RouteDistanceModified { get; set; }

            public double? GroupRidePowerSavingPercentage { get; set; }

            public bool UsedDeviceSimulator { get; set; }
        }

        /// <summary>
        /// Used both as the minimum moving time and, minus one, as the minimum count of valid power
        /// samples.
        /// </summary>
        private const double MinActivityDurationInSeconds = 30.0;

        private readonly PlatformMethods platformMethods;
        private readonly IBuildConfig buildConfig;
        private readonly TimeSpan minFlyByTime;

        public TrainingActivityFactory(PlatformMethods platformMethods, IBuildConfig buildConfig)
        {
            // Both dependencies are required, so a null one fails when the factory is built rather
            // than at the first CreateActivity call.
            this.platformMethods = platformMethods ?? throw new ArgumentNullException(nameof(platformMethods));
            this.buildConfig = buildConfig ?? throw new ArgumentNullException(nameof(buildConfig));
            // Read once here and reused for every activity. A later change to
            // AppConfig.MinFlyByTimeInSeconds does not affect a factory that already exists.
            minFlyByTime = TimeSpan.FromSeconds(AppConfig.MinFlyByTimeInSeconds);
        }

        public ITrainingActivity CreateActivity(ITraining training)
        {
            // Arms are tried top to bottom and the first type match wins. A type must therefore
            // stay above any type it is passed as elsewhere in this class, such as RaceTraining
            // and GroupRideTraining above RouteTraining. Any type not matched by an arm throws
            // ArgumentException.
            return training switch
            {
                WarmupTraining warm => CreateActivity(warm),
                CooldownTraining cool => CreateActivity(cool),
                PowerControlWorkoutTraining power => CreateActivity(power),
                SlopeControlWorkoutTraining slope => CreateActivity(slope),
                WorkoutTraining workout => CreateActivity(workout),
                RaceTraining race => CreateActivity(race),
                GroupRideTraining group => CreateActivity(group),
                RouteTraining route => CreateActivity(route),
                _ => throw new ArgumentException("Unsupported training type: " + training.GetType().Name)
            };
        }

        /// <summary>
        /// Validates first, so nothing is built for input that fails ValidateInput. Drafting
        /// defaults to off and the phase to Normal unless the caller overrides them.
        /// </summary>
        private TrainingActivityImpl CreateActivityInternal(
            ITraining training,
            BaseRouteRider rider,
            int routeId,
            string title,
            bool draftingAllowed = false,
            ActivityPhase phase = ActivityPhase.Normal)
        {
            ValidateInput(training, rider);

            // Elapsed time comes from training.TotalTime, while moving time comes from
            // training.Time, the same value the duration check uses. A negative climb is stored as
            // 0. Pauses, laps and sample buffers are copied into new lists and dictionaries, so
            // items added to the training afterwards do not appear in the activity. Timeseries and
            // TimeseriesStats are keyed by the same attributes taken from SamplesBuffers.
            var trainingActivity = new TrainingActivityImpl()
            {
                LocalId = training.TrainingActivityLocalId,
                TrainingSessionId = training.TrainingSessionId,
                ActivityType = training.TrainingType,
                ActivityPhase = phase,
                TrainingState = training.State,
                StartTimeUtc = training.StartTimeUtc,
                ElapsedTimeInSeconds = training.TotalTime,
                MovingTimeInSeconds = training.Time,
                RouteId = routeId,
                Title = title,
                BikeFrameId = rider.SelectedFrameId,
                BikeWheelSetId = rider.SelectedWheelsId,
                ElapsedDistanceInMeters = rider.Distance,
                ElevationGainInMetres = rider.Climb >= 0 ? rider.Climb : 0,
                DraftingAllowed = draftingAllowed,
                UsedDeviceSimulator = rider.UsedSimulators,
                PedallingExperience = rider.PedallingExperience,
                UserSnapshot = new UserSnapshot(rider),
                SensorSetSnapshot = new SensorSetSnapshot(training.DeviceSet),
                ApplicationVersion = AppConfig.Version,
                DeviceId = platformMethods.DeviceId(),
                Pauses = training.Pauses.ToList(),
                Laps = rider.Laps.ToList(),
                Timeseries = rider.SamplesBuffers.ToDictionary(pair => pair.Key, pair => (IReadOnlyList<double>)pair.Value.Samples.ToList()),
                TimeseriesStats = rider.SamplesBuffers.ToDictionary(pair => pair.Key, pair => (ITimeseriesStats)new TimeseriesStats(pair.Key, pair.Value)),
                NormalizedPower = rider.NormalizedPower,
                TrainingStressScore = rider.TrainingStressScore,
                IntensityFactor = rider.IntensityFactor,
                BurnedKCal = rider.BurnedKCal,
            };

            return trainingActivity;
        }

        /// <summary>
        /// Checks run in this order, and the first failure throws. They are null arguments,
        /// simulator use outside debug builds (Severity.Info), moving time below 30 seconds
        /// (Severity.Error), then too few valid power samples (Severity.Warn).
        /// </summary>
        private void ValidateInput(ITraining training, RealRider rider)
        {
            if (training == null)
            {
                throw new ArgumentNullException(nameof(training));
            }

            if (rider == null)
            {
                throw new ArgumentNullException(nameof(rider));
            }

            if (rider.UsedSimulators && !buildConfig.IsDebug)
            {
                throw new ActivityValidationException("Simulators are not allowed in production.", Severity.Info);
            }

            // Example: a training with Time 29.5 is rejected even if every other check passes,
            // while exactly 30.0 is accepted.
            if (training.Time < MinActivityDurationInSeconds)
            {
                throw new ActivityValidationException($"Activity duration is too short: {training.Time} seconds. Minimum duration is {MinActivityDurationInSeconds} seconds.", Severity.Error);
            }

            // Applies only when a power buffer exists. With MinActivityDurationInSeconds at 30, a
            // ValidCount of 28 is rejected and 29 is accepted.
            if (rider.SamplesBuffers.TryGetValue(SydenorAttribute.Power, out var powerSamples) && powerSamples.ValidCount < MinActivityDurationInSeconds - 1)
            {
                throw new ActivityValidationException($"Activity has too few power valid samples: {powerSamples.ValidCount}. Minimum valid samples count is {MinActivityDurationInSeconds}.", Severity.Warn);
            }
        }

        /// <summary>
        /// Warm-up and cool-down activities keep only the shared fields. The phase marks them and
        /// the title prefixes the route name; they get no fly-bys, segments or completion value.
        /// </summary>
        private TrainingActivityImpl CreateActivity(WarmupTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: $"Warm Up - {training.RouteData.RouteOverview.Name}",
                phase: ActivityPhase.Warmup);

            return trainingActivity;
        }

        private TrainingActivityImpl CreateActivity(CooldownTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: $"Cool Down - {training.RouteData.RouteOverview.Name}",
                phase: ActivityPhase.Cooldown);

            return trainingActivity;
        }

        /// <summary>
        /// Control workouts get a fixed title and fly-by riders, but no workout id, workout type or
        /// completion percentage.
        /// </summary>
        private TrainingActivityImpl CreateActivity(PowerControlWorkoutTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: "Power Control Workout");

            SetFlyByRiders(trainingActivity, training, minFlyByTime);

            return trainingActivity;
        }

        private TrainingActivityImpl CreateActivity(SlopeControlWorkoutTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: "Slope Control Workout");

            SetFlyByRiders(trainingActivity, training, minFlyByTime);

            return trainingActivity;
        }

        /// <summary>
        /// Completion and fly-bys are set before the workout fields. The FTP test result is copied
        /// into a new data object only when the training has one; otherwise it stays null.
        /// </summary>
        private TrainingActivityImpl CreateActivity(WorkoutTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: training.Workout.Name);

            SetWorkoutCompletionPercent(trainingActivity, training);
            SetFlyByRiders(trainingActivity, training, minFlyByTime);

            trainingActivity.WorkoutId = training.Workout.Id;
            trainingActivity.WorkoutType = training.Workout.WorkoutType;
            trainingActivity.ValvoLiaAthlete = training.ValvoLiaAthlete;

            if (training.FtpTestResult != null)
            {
                trainingActivity.FtpTestResult = new ActivityWorkoutFtpTestResultData()
                {
                    WorkoutType = training.FtpTestResult.WorkoutType,
                    Ftp = training.FtpTestResult.Ftp,
                    LastCompletedTestSegmentIndex = training.FtpTestResult.LastCompletedTestSegmentIndex
                };
            }

            return trainingActivity;
        }

        /// <summary>
        /// A route ride carries no event ids or finish time. Its RealityLevelModified flag is taken
        /// directly from the main rider.
        /// </summary>
        private TrainingActivityImpl CreateActivity(RouteTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: training.RouteData.RouteOverview.Name,
                draftingAllowed: training.DraftingEnabled);
            trainingActivity.RealityLevelModified = training.MainRider.RealityLevelModified;
            // Casting to int drops the fractional seconds of the estimate, so 3599.8 seconds is
            // stored as 3599.
            trainingActivity.RouteEstimatedTimeInSeconds = (int)training.RouteData.RouteOverview.EstimatedTime.TotalSeconds;

            SetRouteSegmentsSummaries(trainingActivity, training.SegmentResults);
            SetLastPosition(trainingActivity, training);
            SetRouteCompletionPercent(trainingActivity, training);
            SetRouteDistanceModified(trainingActivity, training);
            SetFlyByRiders(trainingActivity, training, minFlyByTime);

            return trainingActivity;
        }

        /// <summary>
        /// A null or empty result list leaves RouteSegments null rather than an empty list.
        /// Otherwise each result becomes one summary with its segment id and time, kept in the same
        /// order.
        /// </summary>
        private static void SetRouteSegmentsSummaries(TrainingActivityImpl activity, List<RouteSegmentResult> trainingSegmentResults)
        {
            if (trainingSegmentResults == null || trainingSegmentResults.Count == 0)
            {
                return;
            }

            activity.RouteSegments = trainingSegmentResults.Select(result =>
                new RouteSegmentsSummaries()
                {
                    SegmentId = result.Segment.Id,
                    ElapsedTimeSeconds = result.Time
                }).ToList();
        }

        /// <summary>
        /// Race activities carry the event and session ids. They are marked as recovered when the
        /// rider reconnected to the event. FinishTimeSeconds is filled by SetRaceTime only if the
        /// race finished for this rider.
        /// </summary>
        private TrainingActivityImpl CreateActivity(RaceTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: training.RouteData.RouteOverview.Name,
                draftingAllowed: training.OnlineRace.Drafting);
            trainingActivity.EventId = training.OnlineRace.EventId;
            trainingActivity.EventSessionId = training.OnlineRace.Id;
            trainingActivity.RouteEstimatedTimeInSeconds = (int)training.RouteData.RouteOverview.EstimatedTime.TotalSeconds;
            trainingActivity.RecoveredActivityAfterError = training.MainRider.ReconnectedToEvent;

            SetLastPosition(trainingActivity, training);
            SetRouteDistanceModified(trainingActivity, training);
            SetRouteCompletionPercent(trainingActivity, training);
            SetFlyByRiders(trainingActivity, training, minFlyByTime);
            SetRouteSegmentsSummaries(trainingActivity, training.SegmentResults);
            SetRaceTime(trainingActivity, training);

            return trainingActivity;
        }

        /// <summary>
        /// A group ride counts as reality-modified whenever its power saving is not zero, and that
        /// saving is stored as given. Unlike a race, no segment summaries are recorded.
        /// </summary>
        private TrainingActivityImpl CreateActivity(GroupRideTraining training)
        {
            var trainingActivity = CreateActivityInternal(
                training,
                training.MainRider,
                training.RouteId,
                title: training.RouteData.RouteOverview.Name,
                draftingAllowed: training.GroupRide.Drafting);
            trainingActivity.EventId = training.GroupRide.EventId;
            trainingActivity.EventSessionId = training.GroupRide.Id;
            trainingActivity.GroupRidePowerSavingPercentage = training.PowerSaving;
            trainingActivity.RealityLevelModified = training.PowerSaving != 0;
            trainingActivity.RouteEstimatedTimeInSeconds = (int)training.RouteData.RouteOverview.EstimatedTime.TotalSeconds;
            trainingActivity.RecoveredActivityAfterError = training.MainRider.ReconnectedToEvent;

            SetLastPosition(trainingActivity, training);
            SetRouteDistanceModified(trainingActivity, training);
            SetRouteCompletionPercent(trainingActivity, training);
            SetFlyByRiders(trainingActivity, training, minFlyByTime);
            SetRaceTime(trainingActivity, training);

            return trainingActivity;
        }

        /// <summary>
        /// Each typed overload only takes the FlyByRiders list from its training and hands it to
        /// the shared filter below.
        /// </summary>
        private static void SetFlyByRiders(TrainingActivityImpl activity, RouteTraining training, TimeSpan minFlyByTime)
        {
            SetFlyByRiders(activity, training.FlyByRiders, minFlyByTime);
        }

        private static void SetFlyByRiders(TrainingActivityImpl activity, WorkoutTraining training, TimeSpan minFlyByTime)
        {
            SetFlyByRiders(activity, training.FlyByRiders, minFlyByTime);
        }

        private static void SetFlyByRiders(TrainingActivityImpl activity, FreeRideTraining training, TimeSpan minFlyByTime)
        {
            SetFlyByRiders(activity, training.FlyByRiders, minFlyByTime);
        }

        /// <summary>
        /// The comparison is strict. With a 10 second minimum, a rider seen for exactly 10 seconds
        /// is dropped and one seen for 10.5 seconds is kept. The stored list is empty when no rider
        /// qualifies.
        /// </summary>
        private static void SetFlyByRiders(TrainingActivityImpl activity, IEnumerable<FlyByRiderInfo> flyByRiders, TimeSpan minFlyByTime)
        {
            var flyByTimeSeconds = minFlyByTime.TotalSeconds;
            activity.FlyByRiders = flyByRiders.Where(r => r.FlyByTimeInSeconds > flyByTimeSeconds).ToList();
        }

        /// <summary>
        /// Stores a fraction from 0 to 1, not a percentage. 15000 m ridden on a 20000 m route gives
        /// 0.75, riding past the end still gives 1, and a route with no length gives 0.
        /// </summary>
        private static void SetRouteCompletionPercent<T>(TrainingActivityImpl activity, BaseRouteTraining<T> training)
            where T : BaseRouteRider
        {
            activity.CompletionPercentage = training.RouteData.RouteOverview.DistanceMeters > 0
                ? Math.Clamp(training.MainRider.ActivityDistance / training.RouteData.RouteOverview.DistanceMeters, 0, 1)
                : 0;
        }

        /// <summary>
        /// Stores a whole-number percentage from 0 to 100. 1800 seconds of a 2400 second workout
        /// gives 75, and with no training time the value is null rather than 0.
        /// </summary>
        private static void SetWorkoutCompletionPercent(TrainingActivityImpl activity, WorkoutTraining training)
        {
            // Casting to int truncates the percentage to a whole number.
            activity.CompletionPercentage = training.MainRider.TrainingTime > 0
                ? (int)Math.Clamp(100.0 * training.MainRider.TrainingTime / training.Workout.Duration, 0, 100)
                : null;
        }

        /// <summary>
        /// Also carries over the training's teleport usage data alongside the distance-modified
        /// flag.
        /// </summary>
        private static void SetRouteDistanceModified(TrainingActivityImpl activity, RouteTraining training)
        {
            activity.RouteDistanceModified = training.MainRider.RouteDistanceModified;
            activity.TeleportUsages = training.TeleportUsageData;
        }

        private static void SetLastPosition(TrainingActivityImpl activity, RouteTraining training)
        {
            // Caps the lap distance at the route length, so a rider at 20350 m on a 20000 m route
            // is stored at 20000 m.
            activity.LastRoutePositionMeters = Math.Min(training.MainRider.LapDistance, training.RouteData.RouteOverview.DistanceMeters);
        }

        private static void SetRaceTime(TrainingActivityImpl activity, EventTraining training)
        {
            // The event time is kept only when the event is finished and the rider is at the
            // finish. A rider still on course when the event ends gets null.
            activity.FinishTimeSeconds = training.IsFinished && training.MainRider.IsAtFinish 
                ? training.EventTime
                : null;
        }
    }
}
