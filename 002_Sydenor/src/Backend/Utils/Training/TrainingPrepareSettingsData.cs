/*
 * Describes one requested ride start as a set of settings. Each static factory fills only the
 * fields its kind of start needs and leaves the rest at their defaults (0, false, null). Every
 * instance draws a fresh SessionId when it is constructed, so two objects built by the same
 * factory call with the same arguments never share a session id. Control-workout state is derived:
 * IsControlWorkout is true exactly when ControlWorkoutType holds a value.
 */
using System;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Workout.ControlWorkout;

namespace Sydenor.Backend.Utils.Training
{
    /// <summary>
    /// What the user asked to ride; the training screen settings are made from it. Each start
    /// gets a new session id.
    /// </summary>
    public class TrainingPrepareSettingsData
    {
        /// <summary>
        /// The property initializer assigns a new id to each instance, and the public setter still
        /// lets a caller replace it.
        /// </summary>
        public Guid SessionId { get; set; } = Guid.NewGuid();
        public int RouteId { get; set; }
        public int WorkoutId { get; set; }
        public string EventSessionId { get; set; }
        public string EventPassword { get; set; }
        public bool WatchMode { get; set; }
        public bool Tutorial { get; set; }
        public bool FocusMode { get; set; }
        public bool RaceMode { get; set; }
        public bool AsRideNext { get; set; }
        public bool AsLongTermChallengeStage { get; set; }
        public bool AsRouteCreatorPreview { get; set; }
        public string RouteCreatorPreviewFilePath { get; set; }
        public string TeleportToUserFirebaseUid { get; set; }
        public string FollowRiderFirebaseUid { get; set; }
        public TrialChallengeTaskItem TrialChallengeTask { get; set; }
        public ControlWorkoutType? ControlWorkoutType { get; set; }
        public double? ControlWorkoutTargetValue { get; set; }
        /// <summary>
        /// Computed rather than stored: only setting ControlWorkoutType makes this true, and a
        /// ControlWorkoutTargetValue on its own does not.
        /// </summary>
        public bool IsControlWorkout => ControlWorkoutType != null;
        public bool IsFreeWorkout { get; set; }
        public int? FreeWorkoutTargetPower { get; set; }
        public string RecommendationId { get; set; }
        public TimeSpan? EstimatedTime { get; set; }

        public static TrainingPrepareSettingsData CreateRide(int routeId, bool focusMode = false, bool asLongTermChallengeStage = false, bool asRideNext = false) =>
            new TrainingPrepareSettingsData { RouteId = routeId, FocusMode = focusMode, AsLongTermChallengeStage = asLongTermChallengeStage, AsRideNext = asRideNext };

        /// <summary>
        /// A routeId of 0 is the same value that route-less starts such as
        /// CreateRouteCreatorPreview leave in RouteId.
        /// </summary>
        public static TrainingPrepareSettingsData CreateWorkout(int workoutId, int routeId = 0, bool focusMode = false) =>
            new TrainingPrepareSettingsData { WorkoutId = workoutId, RouteId = routeId, FocusMode = focusMode };

        public static TrainingPrepareSettingsData CreateEvent(string eventSessionId, int routeId, string password = null) =>
            new TrainingPrepareSettingsData { EventSessionId = eventSessionId, RouteId = routeId, EventPassword = password };

        public static TrainingPrepareSettingsData CreateWatch(int routeId) =>
            new TrainingPrepareSettingsData { RouteId = routeId, WatchMode = true };

        public static TrainingPrepareSettingsData CreateTeleportToRider(string firebaseUid, int routeId) =>
            new TrainingPrepareSettingsData { TeleportToUserFirebaseUid = firebaseUid, RouteId = routeId };

        /// <summary>
        /// Following a rider is a watch-mode start tied to an event session. CreateTeleportToRider,
        /// by contrast, leaves WatchMode false and sets no event.
        /// </summary>
        public static TrainingPrepareSettingsData CreateFollowRider(string firebaseUid, int routeId, string eventSessionId) =>
            new TrainingPrepareSettingsData { FollowRiderFirebaseUid = firebaseUid, RouteId = routeId, EventSessionId = eventSessionId, WatchMode = true };

        /// <summary>
        /// Route and workout are copied from the task, and a task with no WorkoutId maps to 0, just
        /// like a plain ride. task must not be null, because its members are read here.
        /// </summary>
        public static TrainingPrepareSettingsData CreateTrialChallengeTask(TrialChallengeTaskItem task) =>
            new TrainingPrepareSettingsData { TrialChallengeTask = task, RouteId = task.RouteId, WorkoutId = task.WorkoutId ?? 0 };

        public static TrainingPrepareSettingsData CreateRouteCreatorPreview(string routeDetailFilePath) =>
            new TrainingPrepareSettingsData { AsRouteCreatorPreview = true, RouteCreatorPreviewFilePath = routeDetailFilePath };
    }
}
