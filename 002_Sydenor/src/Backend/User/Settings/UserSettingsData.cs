/*
 * Defines the per-device user settings that are serialized with BaseData, along with the fixed
 * option lists that settings screens choose from and a nested Default table of reset values.
 * Properties start from their initializers when an instance is created, and ResetToDefault later
 * reapplies a subset of them from Default. The extension class adds read-only checks on these
 * settings and on UserSettingsDataRemote, such as whether a count or reality level sits at either
 * end of its option list, or whether a named one-time flag is set.
 */
using System;

using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Common.ScreenSystem;
using Sydenor.Backend.Route.PerformanceTest;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Training.Drafting;

using UnityEngine;

namespace Sydenor.Backend.User.Settings
{
    [Serializable]
    public class UserSettingsDataLocal : BaseData
    {
        public const int InitialGhostRiderCount = 3;

        /// <summary>
        /// The option arrays are listed in ascending order, and the HasMinimal and HasMaximal
        /// checks below depend on that: they treat the first and last entries as the lower and
        /// upper bounds.
        /// </summary>
        public static readonly int[] SimulatorPowerValues = new[] { 0, 50, 150, 200, 300, 500, 800, 1000 };
        public static readonly int[] GhostRiderCountValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        /// <summary>
        /// Steps grow wider as the count rises, so a single list covers both small groups and
        /// thousands of test riders.
        /// </summary>
        public static readonly int[] TestRiderCountValues =
            { 0, 1, 5, 10, 20, 30, 50, 100, 200, 500, 1000, 2000, 3000, 5000, };
        public static readonly int[] TestRiderSpeedValues = { 0, 3, 6, 10, 20, 30, 40, 50, 60, 80, 100 };
        /// <summary>
        /// Unlike the speed and count lists, this list has no zero entry; its lowest cadence is 15.
        /// </summary>
        public static readonly int[] TestRiderCadenceValues = { 15, 25, 40, 50, 60, 70, 80, 90, 100 };
        /// <summary>
        /// Holds the allowed values for UIScale, from 1.0 up to 1.5 in steps of 0.1.
        /// </summary>
        public static readonly float[] UiScaleValues = { 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };
        public static readonly DraftingDisplayUnit[] DraftingDisplayUnitsVales = { DraftingDisplayUnit.Percent, DraftingDisplayUnit.Watt };

        public string AppVersion { get; set; }
        public string RememberMe { get; set; }
        public bool AntEverUsed { get; set; }
        public bool ShowDebugViews { get; set; }
        public VideoPlayerPreference VideoPlayerPreference { get; set; }
        public bool HideNetRiders { get; set; }
        public bool PersonalBestVirtualRider { get; set; }

        public bool ShowSplitInfo { get; set; } = true;
        public UserAvatarSetup LastAvatarSetup { get; set; }
        public ValvoLiaAthlete ValvoLiaAthleteInfo { get; set; }
        public bool ShowAppUpdatedScreen { get; set; }
        public PerformanceTestMode PerformanceTestMode { get; set; }
        public int TestRiderCount { get; set; }
        /// <summary>
        /// The three test rider defaults come from Default, so a new instance starts at 200 power,
        /// 20 speed and 70 cadence.
        /// </summary>
        public int TestRiderPower { get; set; } = Default.TestRiderPower;
        public int TestRiderSpeed { get; set; } = Default.TestRiderSpeed;
        public int TestRiderCadence { get; set; } = Default.TestRiderCadence;
        public TestRiderSpeedSource TestRiderSpeedSource { get; set; }
        public TestRiderMode TestRiderMode { get; set; }
        public TestRidersMode TestRidersMode { get; set; }
        public TestRiderGender TestRiderGender { get; set; }
        public bool TestRiderConstantPower { get; set; }


        /// <summary>
        /// A new instance starts with 3 ghost riders, but ResetToDefault sets
        /// Default.GhostRiderCount, which is 0.
        /// </summary>
        public int GhostRiderCount { get; set; } = InitialGhostRiderCount;
        public bool AutomaticSnapshotsEnabled { get; set; } = true;
        public bool KudosEnabled { get; set; } = true;
        public bool AppleHealthIntegrationEnabled { get; set; } = true;


        /// <summary>
        /// Same starting value as Default.DefaultScalingModifier, so a new instance and a reset one
        /// agree.
        /// </summary>
        public ScalingModifier ScalingModifier { get; set; } = ScalingModifier.M;
        public DateTime LastFtpTestDate { get; set; }

        /// <summary>
        /// Wifi power sensor, FEC protocol
        /// True: sensor is preferred over Bluetooth
        /// False: simulator is preffered
        /// </summary>
        public bool WifiSensorEnabled { get; set; } = true;

        /// <summary>
        /// Use Virtual shifting with on screen arrows
        /// </summary>
        public bool OnScreenVirtualShiftingEnabled { get; set; } = false;

        public string DownloadsFolder { get; set; }

        /// <summary>
        /// The legacy screens' scale, one of UiScaleValues.
        /// </summary>
        public float UIScale { get; set; } = 1f;
        public bool ShowRouteHash { get; set; }
        public bool ShowNearbyRiders { get; set; } = true;
        public RiderLabelsVisibility RiderLabelsVisibility { get; set; }
        public RideMode PreferredRideMode { get; set; }
        public EtaRidersDifficulty AIBuddyMode { get; set; }

        /// <summary>
        /// Resets this instance to its default state.
        /// Remember to update this method when adding/updating fields
        /// </summary>
        public void ResetToDefault()
        {
            // Only the eleven fields assigned below are reset; others such as RememberMe,
            // AppVersion, UIScale and all test rider settings keep their current values.
            GhostRiderCount = UserSettingsDataLocal.Default.GhostRiderCount;
            VideoPlayerPreference = Default.VideoPlayerPreference;
            AutomaticSnapshotsEnabled = Default.AutoSnapshotsEnabled;
            KudosEnabled = Default.KudosEnabled;
            HideNetRiders = Default.HideNetRiders;
            AppleHealthIntegrationEnabled = Default.AppleIntegrationEnabled;
            PersonalBestVirtualRider = Default.PersonalBestVirtualRider;
            ScalingModifier = Default.DefaultScalingModifier;
            WifiSensorEnabled = Default.WifiSensorEnabled;
            OnScreenVirtualShiftingEnabled = Default.OnScreenVirtualShiftingEnabled;
            // Default.DownloadsFolder is null, so a reset clears any folder the user chose.
            DownloadsFolder = Default.DownloadsFolder;
        }

        public static class Default
        {
            public const int GhostRiderCount = 0;
            public const bool AutoSnapshotsEnabled = true;
            public const bool KudosEnabled = true;
            public const bool HideNetRiders = false;
            public const VideoPlayerPreference VideoPlayerPreference = Backend.Settings.VideoPlayerPreference.None;
            public const bool PersonalBestVirtualRider = false;
            public const ScalingModifier DefaultScalingModifier = ScalingModifier.M;
            public const bool AppleIntegrationEnabled = true;
            public const int TestRiderCount = 0;
            public const int TestRiderPower = 200;
            public const int TestRiderSpeed = 20;
            public const int TestRiderCadence = 70;
            public const bool TestRiderConstantPower = false;
            public const bool WifiSensorEnabled = true;
            public const bool OnScreenVirtualShiftingEnabled = false;

            /// <summary>
            /// A null constant is used here, so a reset leaves no downloads folder set.
            /// </summary>
            public const string DownloadsFolder = null;
        }
    }

    public static class UserSettingsDataExtensions
    {
        /// <summary>
        /// Labels show unless the user has hidden them.
        /// </summary>
        public static bool AreRiderLabelsEnabled(this UserSettingsDataLocal data) =>
            data.RiderLabelsVisibility != RiderLabelsVisibility.Hide;

        /// <summary>
        /// True only at the first entry of GhostRiderCountValues, which is 0; for example, a count
        /// of 0 gives true and a count of 1 gives false.
        /// </summary>
        public static bool HasMinimalGhostRiderCount(this UserSettingsDataLocal data) =>
            data.GhostRiderCount == UserSettingsDataLocal.GhostRiderCountValues[0];

        /// <summary>
        /// Index ^1 is the last entry, 10, so a count of 10 gives true.
        /// </summary>
        public static bool HasMaximalGhostRiderCount(this UserSettingsDataLocal data) =>
            data.GhostRiderCount == UserSettingsDataLocal.GhostRiderCountValues[^1];

        /// <summary>
        /// An approximate float comparison is used, so a stored level that is close to 1.0 but not
        /// exactly 1.0 still counts as the default.
        /// </summary>
        public static bool HasDefaultRealityLevel(this UserSettingsDataRemote data) =>
            Mathf.Approximately(data.RealityLevel, 1.0f);

        /// <summary>
        /// Compares against the first and last entries of UserSettingsDataRemote.RealityLevels,
        /// using the same tolerance as the default check.
        /// </summary>
        public static bool HasMinimalRealityLevel(this UserSettingsDataRemote data) =>
            Mathf.Approximately(data.RealityLevel, UserSettingsDataRemote.RealityLevels[0]);

        public static bool HasMaximalRealityLevel(this UserSettingsDataRemote data) =>
            Mathf.Approximately(data.RealityLevel, UserSettingsDataRemote.RealityLevels[^1]);

        public static bool IsFlagTrue(this UserSettingsDataRemote data, string key)
        {
            // When data is null the null-conditional chain yields a null bool, and comparing with
            // true turns that into false instead of throwing. A missing key also falls through to
            // false.
            if (data?.OneTimeFlags.TryGetValue(key, out var flagValue) == true)
            {
                return flagValue;
            }

            return false;
        }
    }
}
