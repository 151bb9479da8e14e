/*
 * Builds one FeatureFlagBff per FeatureFlag value once, named by the enum name. The two numeric
 * flags are typed Int and all others Bool. ToFlag returns that shared instance, and IsFeatureFlag
 * compares a key with its Flag value using exact, case-sensitive string equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Requests;

namespace Sydenor.Backend.FeatureFlags
{
    public static class FeatureFlagBffExtension
    {
        // One instance per flag, so the flag manager's cache keyed by FeatureFlagBff finds it again.
        private static readonly Dictionary<FeatureFlag, FeatureFlagBff> Flags = Enum.GetValues(typeof(FeatureFlag))
            .Cast<FeatureFlag>()
            .ToDictionary(f => f, f => new FeatureFlagBff(f.ToString(), f switch {
                FeatureFlag.DiagnosticsLevel or FeatureFlag.DefaultPacePartnersCount => FeatureFlagType.Int,
                _ => FeatureFlagType.Bool
            }));

        public static FeatureFlagBff ToFlag(this FeatureFlag flag) => Flags[flag];

        public static bool IsFeatureFlag(this string flagKey, FeatureFlag flag) => flagKey == flag.ToFlag().Flag;
    }
}
