/*
 * Converts settings identifiers between their server string keys and the SettingsType enum, and
 * gives each type its localized title. Matching is exact and case-sensitive. An unrecognized
 * string, including null, maps to Unknown. A type without a title key yields an empty string
 * without a lookup. For example, "sounds" maps to Sounds, whose key "SettingsSoundsLabel" is then
 * looked up through I18n.
 */
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.Settings
{
    public static class SettingsTypeExtensions
    {
        /// <summary>
        /// A null string matches none of the constant patterns, so it falls through to Unknown. A
        /// key in a different case, such as "Sounds", also falls through.
        /// </summary>
        public static SettingsType ConvertToSettingsType(this string type)
        {
            return type switch
            {
                "ride_screen_customization" => SettingsType.RideScreenCustomization,
                "workout_screen_customization" => SettingsType.WorkoutScreenCustomization,
                "menu_ui_scale" => SettingsType.MenuUiScale,
                "sounds" => SettingsType.Sounds,
                "language" => SettingsType.Language,
                "downloads" => SettingsType.Downloads,
                "panorama" => SettingsType.Panorama,
                "ride_next" => SettingsType.RideNext,
                "enable_warmup_cooldown" => SettingsType.EnableWarmupCooldown,
                "enable_wifi_sensor" => SettingsType.EnableWifiSensor,
                "auto_snapshots" => SettingsType.AutoSnapshots,
                "save_warmup_cooldown" => SettingsType.SaveWarmupCooldown,
                "apple_health" => SettingsType.AppleHealth,
                "on_screen_virtual_shifting" => SettingsType.OnScreenVirtualShifting,
                "ghost_riders" => SettingsType.GhostRiders,
                "reality_level" => SettingsType.RealityLevel,
                "camera_distance" => SettingsType.CameraDistance,
                "hide_others" => SettingsType.HideOthers,
                "route_segments" => SettingsType.RouteSegments,
                "graphics_quality" => SettingsType.GraphicsQuality,
                "video_quality" => SettingsType.VideoQuality,
                "video_hw_acceleration" => SettingsType.VideoHwAcceleration,
                _ => SettingsType.Unknown,
            };
        }

        public static string GetTranslatedTitle(this SettingsType type)
        {
            // Unknown and any value not listed get an empty key.
            var translationKey = type switch
            {
                SettingsType.RideScreenCustomization => "SettingsRideScreenLabel",
                SettingsType.WorkoutScreenCustomization => "SettingsWorkoutScreenLabel",
                SettingsType.MenuUiScale => "SettingsMenuUIScaleLabel",
                SettingsType.Sounds => "SettingsSoundsLabel",
                SettingsType.Language => "SettingsLanguageLabel",
                SettingsType.Downloads => "SettingsDownloadsLabel",
                SettingsType.Panorama => "SettingsPanoramicViewLabel",
                SettingsType.RideNext => "SettingsRecommendNextRideLabel",
                SettingsType.EnableWarmupCooldown => "SettingsEnableWarmupCooldownLabel",
                SettingsType.AutoSnapshots => "SettingsAutoSnapshotsLabel",
                SettingsType.SaveWarmupCooldown => "SettingsSaveWarmupCooldownLabel",
                SettingsType.EnableWifiSensor => "SettingsWifiSensorEnabledLabel",
                SettingsType.AppleHealth => "SettingsAppleHealthLabel",
                SettingsType.OnScreenVirtualShifting => "SettingsOnScreenVirtualShiftingLabel",
                SettingsType.GhostRiders => "RideSettingsGhostRiders",
                SettingsType.RealityLevel => "RideSettingsRealityLevel",
                SettingsType.CameraDistance => "SettingsCameraDistanceDropdownLabel",
                SettingsType.HideOthers => "SettingsHideOtherUsersLabel",
                SettingsType.RouteSegments => "SettingsSydenorRouteSegmentsLabel",
                SettingsType.GraphicsQuality => "SettingsGraphicsQualityDropdownLabel",
                SettingsType.VideoQuality => "SettingsVideoQualityDropdownLabel",
                SettingsType.VideoHwAcceleration => "SettingsHwAccelerationLabel",
                _ => string.Empty,
            };

            // An empty key returns an empty title directly, so I18n is never asked for an empty
            // key.
            return string.IsNullOrEmpty(translationKey)
                ? string.Empty
                : I18n.Get(translationKey);
        }
    }
}
