/*
 * Prepares the current user's avatar for display and reports the outcome as a bool. Init links the
 * caller's token with the provider's operation token. It then awaits, in turn, the parts catalog,
 * the current setup and the prefab load for that setup, returning false as soon as a step yields
 * nothing. AssetBundleUrl is read from the stored app settings only after all of these succeed.
 * Errors other than cancellation are logged and turned into false, while cancellation reaches the
 * caller.
 */
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Common.Cancellation;
using PeldaRia.Logging;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Loads the part catalog, the current user's setup and its part prefabs, in that order.
    /// </summary>
    public class BasicUserAvatarInitializer : IUserAvatarInitializer
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAvatarPartsManager avatarPartsManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly IAvatarAssetManager avatarAssetManager;
        private readonly AppSettingsManager appSettingsManager;
        private readonly IMetricManager metricManager;
        private readonly ICancellationTokenProvider cancellationTokenProvider;

        public BasicUserAvatarInitializer(IAvatarPartsManager avatarPartsManager, IAssetInstanceManager assetInstanceManager,
            IAvatarInfoManager avatarInfoManager, IAvatarAssetManager avatarAssetManager, AppSettingsManager appSettingsManager,
            IMetricManager metricManager, ICancellationTokenProvider cancellationTokenProvider)
        {
            this.avatarPartsManager = avatarPartsManager;
            this.assetInstanceManager = assetInstanceManager;
            this.avatarInfoManager = avatarInfoManager;
            this.avatarAssetManager = avatarAssetManager;
            this.appSettingsManager = appSettingsManager;
            this.metricManager = metricManager;
            this.cancellationTokenProvider = cancellationTokenProvider;
        }

        public string AssetBundleUrl { get; private set; }

        public async Task<bool> Init(CancellationToken ct)
        {
            // Either token cancels the whole sequence; the linked source is disposed when Init
            // returns.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationTokenProvider.GetOperationToken());
            try
            {
                // A null catalog counts as a failed load, and the setup is then never requested.
                if (await avatarPartsManager.GetAllAvailablePartsAsync(linked.Token) == null)
                    return false;
                var setup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync(linked.Token);
                if (!await assetInstanceManager.LoadPrefabsAsync(setup, true, linked.Token))
                    return false;
                // Set only on success, so after a failed Init it keeps its previous value (null at
                // first).
                AssetBundleUrl = appSettingsManager.Load().LastAssetBundleUrl;
                return true;
            }
            catch (System.Exception e) when (!(e is System.OperationCanceledException))
            {
                Log.Error(e, "User avatar data could not be loaded");
                return false;
            }
        }
    }
}
