/*
 * Runs a throttled two-stage network check each time RefreshAsync is called. The first stage reads
 * the platform's reachability flag. The second, only when the device is online and a probe is due,
 * runs repeated probes through IApiCheckingService. Timestamps and the checking flag are shared
 * between calls and decide whether a call does any work. Every outcome goes through SetStatus,
 * which announces only real changes.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.NetworkChecking
{
    /// <summary>
    /// Tells whether the device is online (checked every few seconds) and whether the back end
    /// answers (checked less often, with a few tries before it counts as unreachable). A change is
    /// announced by StatusChanged and NetworkStatusChangedMessage.
    /// </summary>
    [UsedImplicitly]
    public class NetworkCheckingManager : INetworkCheckingManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(5);

        private readonly IApiCheckingService apiCheckingService;
        private readonly IEventAggregator messenger;
        /// <summary>
        /// MinValue makes the first RefreshAsync run both stages without waiting.
        /// </summary>
        private DateTime lastReachabilityCheckUtc = DateTime.MinValue;
        private DateTime lastApiCheckUtc = DateTime.MinValue;
        private bool checking;

        public event Action<NetworkCheckingStatus> StatusChanged;

        public NetworkCheckingStatus CurrentStatus { get; private set; } = new NetworkCheckingStatus(NetworkCheckingStatusType.NotInitialized);

        public NetworkCheckingManager(IApiCheckingService apiCheckingService, IEventAggregator messenger)
        {
            this.apiCheckingService = apiCheckingService;
            this.messenger = messenger;
        }

        public async Task RefreshAsync()
        {
            var now = DateTime.UtcNow;
            // Skips while a check is still awaiting. It also skips until the reachability interval
            // has passed since the last call that got through, whatever that call's result was.
            if (checking || now - lastReachabilityCheckUtc < TimeSpan.FromSeconds(AppConfig.NetworkReachabilityCheckingInterval(5)))
                return;
            checking = true;
            // Set before checking, so a failed or throwing check still waits a full interval.
            lastReachabilityCheckUtc = now;
            try
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    SetStatus(NetworkCheckingStatusType.NotReachable);
                    return;
                }

                var apiDue = now - lastApiCheckUtc >= TimeSpan.FromSeconds(AppConfig.ApiCheckingInterval(30));
                // The API interval is bypassed while the status is NotReachable or NotInitialized.
                // After being offline, the first online call probes at once, even if the last
                // probe was 10 seconds ago.
                if (!apiDue && CurrentStatus.Status != NetworkCheckingStatusType.NotReachable && CurrentStatus.Status != NetworkCheckingStatusType.NotInitialized)
                    return;

                lastApiCheckUtc = now;
                SetStatus(await IsApiReachableAsync() ? NetworkCheckingStatusType.Connected : NetworkCheckingStatusType.ReachableNotConnected);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Network check failed: {Message}", e.Message);
            }
            finally
            {
                // Reset in finally, so early returns and exceptions never leave later calls
                // blocked.
                checking = false;
            }
        }

        private async Task<bool> IsApiReachableAsync()
        {
            // Makes at least one attempt even if the setting is zero or negative; the loop stops
            // at the first success.
            var attempts = Math.Max(1, AppConfig.NumberOfApiCheckingAttempts(3));
            for (var i = 0; i < attempts; i++)
            {
                var result = await apiCheckingService.CheckAsync(AppConfig.NetworkCheckUrl, CheckTimeout);
                if (result.Type == CheckAttemptResultType.Success)
                    return true;
            }
            return false;
        }

        private void SetStatus(NetworkCheckingStatusType status)
        {
            // An equal status is ignored, so listeners and subscribers only see real changes; the
            // event fires before the message is published.
            if (CurrentStatus.Status == status)
                return;
            Log.Info("Network status: {OldStatus} -> {NewStatus}", CurrentStatus.Status, status);
            CurrentStatus = new NetworkCheckingStatus(status);
            StatusChanged?.Invoke(CurrentStatus);
            messenger?.PublishOnBackgroundThread(new NetworkStatusChangedMessage(CurrentStatus));
        }
    }
}
