/*
 * String keys and values for log tags and event properties, plus an extension that turns a Unity
 * RuntimePlatform into a platform tag value. The nested internal classes hold tag names
 * (CustomTagsNames) and the allowed values for some of them: project id, env, activity, logging
 * level and platform. ToPlatformTag maps OSX and Windows players and editors to osx and win,
 * IPhonePlayer to ios, tvOS to tvos, Android to android, and anything else to unknown; for example
 * LinuxPlayer yields unknown.
 */
namespace Sydenor.Backend.Logging
{
    public static class LoggingConstants
    {
        /// <summary>
        /// Tag keys; being internal, they are reachable only inside this assembly, while
        /// GlobalProperties and EventProperties below are public.
        /// </summary>
        internal static class CustomTagsNames
        {
            internal const string Env = "env";
            internal const string Version = "version";
            internal const string Platform = "platform";
            internal const string Screen = "screen";
            internal const string Gpu = "gpu";
            internal const string Os = "os";
            internal const string Cpu = "cpu";
            internal const string ProjectId = "project_id";
            internal const string Route = "route";
            internal const string Activity = "activity";
            internal const string DeviceId = "device_id";
            internal const string LoggingLevel = "logging_level";
            internal const string PerformanceTestId = "performance_test_id";
            internal const string VideoPlayer = "video_player";
            internal const string VideoPlayerQuality = "video_player_quality";
            internal const string VideoPlayerHwAcc = "video_player_hw_acc";
        }

        /// <summary>
        /// Values for the project_id tag, paired by member name with EnvTagValues: Dev and Prod in
        /// each.
        /// </summary>
        internal static class ProjectIdTagValues
        {
            internal const string Dev = "virtualtraining-dev";
            internal const string Prod = "virtualtraining-prod";
        }

        internal static class EnvTagValues
        {
            internal const string Dev = "dev";
            internal const string Prod = "prod";
        }

        /// <summary>
        /// Values for the activity tag; the hyphenated strings such as time-trial and free-ride are
        /// the tag text, not the C# member names.
        /// </summary>
        internal static class ActivityTagValues
        {
            internal const string Event = "event";
            internal const string Workout = "workout";
            internal const string TimeTrial = "time-trial";
            internal const string FreeRide = "free-ride";
            internal const string Training = "training";
        }

        /// <summary>
        /// Logging-level tag values; Warning's text is the shorter warn. The five members match the
        /// five of DiagnosticsLevelType (None, Warn, Info, Metrics, Debug) by name, not by order.
        /// </summary>
        internal static class LoggingLevelTagValues
        {
            internal const string Debug = "debug";
            internal const string Info = "info";
            internal const string Warning = "warn";
            internal const string None = "none";
            internal const string Metrics = "metrics";
        }

        /// <summary>
        /// Values returned by ToPlatformTag; Unknown is its fallback for every platform without its
        /// own case.
        /// </summary>
        internal static class PlatformTagValues
        {
            internal const string OsX = "osx";
            internal const string Win = "win";
            internal const string AppleIOs = "ios";
            internal const string AppleTvOs = "tvos";
            internal const string Android = "android";
            internal const string Unknown = "unknown";
        }

        /// <summary>
        /// Public property keys for tags and user; their text differs from the Datadog attribute
        /// names ddtags and user in DatadogConstants.
        /// </summary>
        public static class GlobalProperties
        {
            public const string Tags = "sydenor_tags";
            public const string User = "sydenor_user";
        }

        /// <summary>
        /// Event property keys with mixed casing: ThreadId, InCache, Refresh and CacheName are
        /// PascalCase, the rest snake_case with a sydenor_ prefix where present, so keep each
        /// string as written.
        /// </summary>
        public static class EventProperties
        {
            public const string LogMetrics = "sydenor_metric";
            public const string Duration = "sydenor_duration";
            public const string Http = "sydenor_http";
            public const string ThreadId = "ThreadId";
            public const string FinishedThreadId = "finished_thread_id";
            public const string InCache = "InCache";
            public const string Refresh = "Refresh";
            public const string CacheName = "CacheName";
        }

        /// <summary>
        /// The platform's tag value; editors count as their desktop platform.
        /// </summary>
        public static string ToPlatformTag(this UnityEngine.RuntimePlatform platform) => platform switch
        {
            UnityEngine.RuntimePlatform.OSXPlayer or UnityEngine.RuntimePlatform.OSXEditor => PlatformTagValues.OsX,
            UnityEngine.RuntimePlatform.WindowsPlayer or UnityEngine.RuntimePlatform.WindowsEditor => PlatformTagValues.Win,
            UnityEngine.RuntimePlatform.IPhonePlayer => PlatformTagValues.AppleIOs,
            UnityEngine.RuntimePlatform.tvOS => PlatformTagValues.AppleTvOs,
            UnityEngine.RuntimePlatform.Android => PlatformTagValues.Android,
            _ => PlatformTagValues.Unknown,
        };
    }
}
