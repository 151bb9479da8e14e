/*
 * Parameter names and fixed values for training analytics events. The public constants are
 * lowercase snake_case keys. The internal constants hold PascalCase value strings grouped under
 * training type and bike type, plus a lowercase unknown fallback.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public static class TrainingAnalyticsConstants
    {
        /// <summary>
        /// Most public names end in ParamName, and their values are the snake_case form of the rest
        /// of the name.
        /// </summary>
        public const string TrainingTypeParamName = "training_type";
        public const string DurationParamName = "duration";
        public const string PauseDurationParamName = "pause_duration";
        public const string WarmUpDurationParamName = "warm_up_duration";
        /// <summary>
        /// These two values say loading where their constant names say Init, and the ride screen
        /// value writes ridescreen as one word.
        /// </summary>
        public const string DashboardInitDurationParamName = "dashboard_loading_duration";
        public const string RideScreenInitDurationParamName = "ridescreen_loading_duration";
        public const string CoolDownDurationParamName = "cool_down_duration";
        public const string RouteIdParamName = "route_id";
        public const string WorkoutIdParamName = "workout_id";
        public const string EventIdParamName = "event_id";
        public const string BikeTypeParamName = "bike_type";
        public const string SportTypeParamName = "sport_type";
        public const string CompletionPercentParamName = "completion_percent";
        public const string EventReenterParamName = "event_reenter";
        public const string StartedFromTutorialParamName = "started_from_tutorial";
        public const string SkipParamName = "skip";
        public const string LateStartParamName = "late_start";
        public const string DraftingEnableParamName = "drafting_enable";
        public const string FrameCountParamName = "frame_count";
        public const string CancelledByUserParamName = "cancelled_by_user";
        public const string ActivityCreatedParamName = "activity_created";
        public const string GhostRidersCountParamName = "ghost_riders_count";
        public const string VirtualRidersCountParamName = "virtual_riders_count";
        public const string ActivityIdParamName = "activity_id";
        /// <summary>
        /// These constants lack the ParamName suffix, but they hold snake_case keys just like the
        /// ones that have it.
        /// </summary>
        public const string PowerAvailability = "power_availability";
        public const string AutoPauseEnabled = "auto_pause_enabled";
        public const string RealityLevelValueParamName = "reality_level";
        public const string PersonalBestEnabled = "personal_best_enabled";
        public const string PreparingRouteTimeoutedParamName = "preparing_route_timeouted";
        public const string MapShowedByUserParamName = "map_showed_by_user";
        /// <summary>
        /// The value is the short key mp_limitation rather than a spelled-out form of the name.
        /// </summary>
        public const string MPConnectionLimitation = "mp_limitation";
        
        internal const string TrainingTypeTraining = "Training";
        internal const string TrainingTypeTimeTrial = "TimeTrial";
        internal const string TrainingTypeWorkout = "Workout";
        internal const string TrainingTypeGroupRide = "GroupRide";
        internal const string TrainingTypeRace = "Race";
        internal const string TrainingTypeFtpTest = "FtpTest";
        internal const string BikeTypeRoad = "Road";
        internal const string BikeTypeTimeTrial = "TT";
        internal const string UnknownValue = "unknown";
    }
}
