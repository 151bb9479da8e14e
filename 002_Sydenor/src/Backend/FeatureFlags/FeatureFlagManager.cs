using ArApp.Bff.Client;
using JetBrains.Annotations;
using PeldaRia.Configurations;

namespace Sydenor.Backend.FeatureFlags
{
    /// <summary>
    /// The app's feature flags, served by the back end's flag service.
    /// </summary>
    [UsedImplicitly]
    public class FeatureFlagManager : LaunchDarklyFeatureFlagManager
    {
        public FeatureFlagManager(IBffFeatureFlagClient bffFeatureFlagClient, IBuildConfig buildConfig)
            : base(bffFeatureFlagClient, buildConfig)
        {
        }
    }
}
