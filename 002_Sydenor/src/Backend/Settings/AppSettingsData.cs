/*
 * Holds the user's app settings as public fields that AppSettingsManager saves to storage as JSON.
 * Fields with defaults take them from the Default class, and ResetToDefault reuses the same
 * constants.
 */
namespace Sydenor.Backend.Settings
{
    public class AppSettingsData
    {
        public string LoggedUserFirebaseUid;
        public string LocalFallbackLanguage;
        public string AppVersion;
        public string LastAssetBundleUrl;

        public int VideoQuality = Default.VideoQuality;
        public bool VideoAutoQuality = Default.VideoAutoQualityEnabled;
        public bool VideoHWAcceleration = Default.VideoHwAccelerationEnabled;
        public int GraphicsQualityNew = Default.GraphicsQualityNew;
        public bool SoundsEnabled = Default.SoundsEnabled;
        public bool ExhibitionMode;
        public bool UseGlobalBike;

        /// <summary>
        /// Single source for the starting values, used both by the field initializers and by
        /// ResetToDefault.
        /// </summary>
        public static class Default
        {
            public const bool VideoAutoQualityEnabled = true;
            public const bool VideoHwAccelerationEnabled = true;
            public const int GraphicsQualityNew = 5;
            public const int VideoQuality = 720;
            public const bool SoundsEnabled = true;
        }

        /// <summary>
        /// Restores only the five video, graphics and sound fields. The user id, language, version,
        /// asset-bundle URL, ExhibitionMode and UseGlobalBike keep their current values.
        /// </summary>
        public void ResetToDefault()
        {
            VideoQuality = Default.VideoQuality;
            VideoAutoQuality = Default.VideoAutoQualityEnabled;
            VideoHWAcceleration = Default.VideoHwAccelerationEnabled;
            GraphicsQualityNew = Default.GraphicsQualityNew;
            SoundsEnabled = Default.SoundsEnabled;
        }
    }
}
