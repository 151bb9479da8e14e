/*
 * Loads feature flags for the current user while user data is initialized. DataInit passes the
 * injected user profile to the feature flag manager's InitAsync and awaits it. A failure is logged
 * as a warning and swallowed, so user data loading continues without flags.
 */
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.FeatureFlags
{
    public class FeatureFlagManagerUserInitializer : IUserDataLoader
    {
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IUserProfile userProfile;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public bool WaitForDataInit => true;

        public FeatureFlagManagerUserInitializer(IFeatureFlagManager featureFlagManager, IUserProfile userProfile)
        {
            this.featureFlagManager = featureFlagManager;
            this.userProfile = userProfile;
        }

        public async Task DataInit(CancellationToken ct)
        {
            try
            {
                await featureFlagManager.InitAsync(userProfile);
            }
            catch (System.Exception ex)
            {
                Log.Warn(ex, "Failed to initialize feature flag manager with user context: {Message}", ex.Message);
            }
        }
    }
}
