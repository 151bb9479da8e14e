/*
 * Holds the ride settings stored on the server, with their defaults given as property
 * initializers. Copying and resetting use reflection over every public writable property. A new
 * plain setting is therefore copied and reset with no code change here. OneTimeFlags and the flag
 * properties are skipped by that reflection and handled separately.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Training.Drafting;

namespace Sydenor.Backend.User.Settings
{
    /// <summary>
    /// The settings kept in the user's data store on the server. One-time flags live in
    /// OneTimeFlags; the flag properties below read and write them.
    /// </summary>
    [Serializable]
    public class UserSettingsDataRemote
    {
        /// <summary>
        /// These are static fields, not properties, so the reflection copy in CopyFrom never
        /// touches these lists.
        /// </summary>
        public static readonly ImmutableArray<float> RealityLevels = ImmutableArray.Create(0f, 0.25f, 0.5f, 0.75f, 1f);
        public static readonly ImmutableArray<int> OvertakingDistances = ImmutableArray.Create(5, 10, 20, 50);

        public float RealityLevel { get; set; } = 1f;
        public int OvertakingDistance { get; set; } = 10;
        public bool AllowPanorama { get; set; } = true;
        public bool RideNextEnabled { get; set; } = true;
        public bool WarmupCooldownEnabled { get; set; } = true;
        public bool SaveWarmupAndCooldownActivity { get; set; } = true;
        public RiderCameraDistance RiderCameraDistance { get; set; } = RiderCameraDistance.Middle;
        public bool ShowAltitudeDetail { get; set; } = true;
        public bool RouteSegmentsEnabled { get; set; } = true;
        public bool LiveSegmentsEnabled { get; set; } = true;
        public PowerUnit PowerUnit { get; set; }
        public bool MapViewKeepNorthUp { get; set; }
        public bool RouteAutoPause { get; set; } = true;
        public bool DraftingEnabled { get; set; } = true;
        public DraftingDisplayUnit DraftingDisplayUnit { get; set; } = DraftingDisplayUnit.Percent;
        public bool AutoCameraModeSwitch { get; set; } = true;
        public bool ShowWorkoutInstructions { get; set; } = true;
        public bool FollowLeader { get; set; }
        public DateTime? DistanceChallengePromptMutedUntil { get; set; }
        public string GlobalChallengePreviousStagePopupId { get; set; }
        public (int Kit, float Weight)[] PacePartners { get; set; }
        public Dictionary<string, bool> OneTimeFlags { get; set; } = new Dictionary<string, bool>();
        public bool JustRideUIVisibility { get; set; } = true;
        public Dictionary<RideScreenVariant, RideScreenCustomization> RideScreenCustomizations { get; set; }
        /// <summary>
        /// The ride screen's scale by platform tag.
        /// </summary>
        public Dictionary<string, RideScreenCustomization> RideScreenCustomization { get; set; }
        public bool BrakingEnabled { get; set; } = true;

        public bool ShowUserGeneratedContentWarning
        {
            // The value is stored inverted: setting false writes true under the ignore flag.
            get => !this.IsFlagTrue(UserSettingsOneTimeFlags.IgnoreUserGeneratedContentWarning);
            set => OneTimeFlags[UserSettingsOneTimeFlags.IgnoreUserGeneratedContentWarning] = !value;
        }

        public bool CompAppConnected
        {
            get => this.IsFlagTrue(UserSettingsOneTimeFlags.CompAppConnected);
            set => OneTimeFlags[UserSettingsOneTimeFlags.CompAppConnected] = value;
        }

        public bool NewUserDashboardTutorialCompleted
        {
            get => this.IsFlagTrue(UserSettingsOneTimeFlags.NewUserDashboardTutorialCompleted);
            set => OneTimeFlags[UserSettingsOneTimeFlags.NewUserDashboardTutorialCompleted] = value;
        }

        public bool RideTutorialCompleted
        {
            get => this.IsFlagTrue(UserSettingsOneTimeFlags.RideTutorialCompleted);
            set => OneTimeFlags[UserSettingsOneTimeFlags.RideTutorialCompleted] = value;
        }

        public UserSettingsDataRemote()
        {
        }

        public UserSettingsDataRemote(UserSettingsDataRemote other)
        {
            if (other == null)
                return;
            CopyFrom(other);
            // A new dictionary is made, so changing flags on the copy leaves the source's flags
            // alone. A null source dictionary gives an empty one.
            OneTimeFlags = new Dictionary<string, bool>(other.OneTimeFlags ?? new Dictionary<string, bool>());
        }

        /// <summary>
        /// Back to the default choices; flags, pace partners and dismissed prompts stay.
        /// </summary>
        public void ResetToDefault()
        {
            // The copy holds its own flags dictionary, taken before the defaults overwrite
            // everything else.
            var keep = new UserSettingsDataRemote(this);
            // Every copied property goes back to its initializer value. Properties without an
            // initializer, such as PowerUnit or RideScreenCustomizations, go back to their type
            // default.
            CopyFrom(new UserSettingsDataRemote());
            OneTimeFlags = keep.OneTimeFlags;
            PacePartners = keep.PacePartners;
            DistanceChallengePromptMutedUntil = keep.DistanceChallengePromptMutedUntil;
            GlobalChallengePreviousStagePopupId = keep.GlobalChallengePreviousStagePopupId;
        }

        private void CopyFrom(UserSettingsDataRemote other)
        {
            // GetProperties also returns the flag properties. Copying them would write into this
            // object's dictionary through their setters, so they are skipped along with
            // OneTimeFlags, which the callers replace as a whole. Reference values such as
            // PacePartners and the customization dictionaries are assigned, not cloned, so both
            // objects then share them.
            foreach (var property in typeof(UserSettingsDataRemote).GetProperties())
                if (property.CanWrite && property.Name != nameof(OneTimeFlags) && !IsFlagProperty(property.Name))
                    property.SetValue(this, property.GetValue(other));
        }

        /// <summary>
        /// A new flag property must be listed here. Otherwise CopyFrom sets it through its setter
        /// from the other object's value.
        /// </summary>
        private static bool IsFlagProperty(string name) =>
            name == nameof(ShowUserGeneratedContentWarning) || name == nameof(CompAppConnected) || name == nameof(NewUserDashboardTutorialCompleted) ||
            name == nameof(RideTutorialCompleted);
    }

    public static class UserSettingsDataRemoteExtensions
    {
        public static bool AreWorkoutInstructionsEnabled(this UserSettingsDataRemote data) => data.ShowWorkoutInstructions;
    }
}
