/*
 * Feature flag identifiers, each with an explicit number so members keep their values when
 * reordered or added. IFeatureFlagManager reads them as bool, int, float or string, each with a
 * default supplied by the caller.
 */
namespace Sydenor.Backend.FeatureFlags
{
    /// <summary>
    /// All feature flags are handled in FeatureFlagManager.cs
    /// </summary>
    public enum FeatureFlag
    {
        /// <summary>
        /// Unknown is 0, so default(FeatureFlag) maps to it.
        /// </summary>
        Unknown = 0,
        
        DiagnosticsLevel = 1,
        
        SXPlayer = 2,
        
        CorruptedVideoCheck = 3,
        
        TileViewAnalytics = 4,
        
        GlobalChallenge = 5,
        
        AdaptiveVideoResolution = 6,
        
        AdvancedMember = 7,
        
        ImmediateAssetsUnload = 8,
        
        HideReverseTrialScreen = 9,
        
        DisableAnticheatSupport = 10,
        
        LongTermChallenge = 11,
        
        RidersPrioritization = 12,
        
        NewActivityUpload = 13,

        TestRiders = 14,
        
        VideoStream2K = 15,

        AppleTV60Fps = 16,
        
        AthleteSnapshotCCA = 17,
        
        ZwiftManufacturerDataMonitoring = 18,
        
        CustomTutorial = 19,
        
        MapView = 20,
        
        DefaultPacePartnersCount = 21,
        
        WorkoutLowTargetOvershootCorrection = 22,

        PacePartnerPowerNoise = 23,

        PacePartnerFixedPower = 24,

        AIBuddy = 25,

        FtpTestPromo = 26,

        IronManSwimlanes = 27,

        AutomaticSnapshots = 28,
    }
}
