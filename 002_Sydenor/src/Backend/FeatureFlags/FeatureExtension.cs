/*
 * Extension methods decide whether developer-only features are available. Access is granted in any
 * debug build or when a feature flag allows it. The IFeatureFlagManager methods read flags through
 * GetBool with a default of false, so a flag that is missing denies access. The legacy
 * IFeatureManager methods all go through one private check that uses HasFlag.
 */
using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.FeatureFlags
{
    public static class FeatureExtension
    {
        /// <summary>
        /// True in debug builds, for advanced members, or when the TestRiders flag is on. The third
        /// clause repeats the first two checks inside CanUseTestRiders, so on its own it adds only
        /// the TestRiders flag.
        /// </summary>
        public static bool CanShowDevSettings(this IFeatureFlagManager fm)
        {
            return BuildConfig.GetInstance().IsDebug ||
                   fm.IsAdvancedUser() ||
                   fm.CanUseTestRiders();
        }
        
        public static bool ShowAdvancedDevOptions(this IFeatureFlagManager fm)
        {
            return fm.CanShowDevSettings();
        }

        public static bool CanUseTestRiders(this IFeatureFlagManager fm)
        {
            return BuildConfig.GetInstance().IsDebug ||
                   fm.IsAdvancedUser() ||
                   fm.GetBool(FeatureFlag.TestRiders, false);
        }

        private static bool IsAdvancedUser(this IFeatureFlagManager fm)
        {
            return fm.GetBool(FeatureFlag.AdvancedMember, false);
        }

#pragma warning disable CS0618
        // The legacy settings' developer switches: debug builds and advanced members only.
        public static bool CanShowRouteHash(this IFeatureManager fm) => IsDeveloper(fm);
        public static bool CanShowDebugViews(this IFeatureManager fm) => IsDeveloper(fm);
        public static bool CanUseSimulators(this IFeatureManager fm) => IsDeveloper(fm);
        public static bool CanChangeBikeSource(this IFeatureManager fm) => IsDeveloper(fm);

        private static bool IsDeveloper(IFeatureManager fm) =>
            BuildConfig.GetInstance().IsDebug || fm.HasFlag(FeatureFlag.AdvancedMember);
#pragma warning restore CS0618
    }
}
