/*
 * Registers for the global challenge, loads it, loads its leaderboard and claims its rewards
 * through the backend client, converting responses into local models and broadcasting state
 * changes. Registering and claiming each publish an empty marker message on the event aggregator
 * so subscribers learn about it, and a successful data load also raises OnDataLoaded with the
 * converted model. The data and leaderboard loaders catch failures, log them by category and
 * return null, so callers must treat null as nothing to show. Reward claiming catches failures too
 * but then publishes nothing. Registration alone lets exceptions reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Client.Model.Exceptions;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Backend.GlobalChallenge
{
    /// <summary>
    /// Carries no data; its arrival alone tells subscribers that RegisterAsync finished without
    /// throwing.
    /// </summary>
    public class GlobalChallengeRefreshedMessage
    {
        
    }

    /// <summary>
    /// An empty signal, published once a reward claim call returns without throwing.
    /// </summary>
    public class GlobalChallengeRewardClaimedMessage
    {
        
    }

    public class GlobalChallengeManager
    {
        private static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();

        private readonly IBffGlobalChallengeClient client;
        private readonly IEventAggregator messenger;
        private readonly IFeatureFlagManager featureFlagManager;
        
        /// <summary>
        /// Raised with the converted model on each successful GetChallengeDataAsync call, before
        /// that call returns. It is not raised when the flag is off or when the load fails.
        /// </summary>
        public event Action<GlobalChallengeData> OnDataLoaded;

        public GlobalChallengeManager(
            IBffGlobalChallengeClient client, 
            IEventAggregator messenger,
            IFeatureFlagManager featureFlagManager)
        {
            this.client = client;
            this.messenger = messenger;
            this.featureFlagManager = featureFlagManager;
        }

        /// <summary>
        /// Has no try/catch: a failed or cancelled registration throws to the caller and no refresh
        /// message is sent. The message is published on a background thread only after the client
        /// call completes.
        /// </summary>
        public async Task RegisterAsync(CancellationToken ct = default)
        {
            await this.client.RegisterAsync(ct);
            this.messenger.PublishOnBackgroundThread(new GlobalChallengeRefreshedMessage());
        }

        public async Task<GlobalChallengeData> GetChallengeDataAsync(CancellationToken ct = default)
        {
            // The flag defaults to false, so when it has no value the feature stays off and no
            // request is made.
            if (!featureFlagManager.GetBool(FeatureFlag.GlobalChallenge, false))
            {
                Log.Info("Global challenge feature is not enabled.");
                return null;
            }

            try
            {
                var result = await this.client.GetAsync(ct);
                var modelData = GlobalChallengeConverter.ConvertToModel(result);
                // Subscribers receive the same model instance that the caller gets back.
                OnDataLoaded?.Invoke(modelData);
                
                return modelData;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is expected and ignored.
            }
            catch (BffApiErrorException bffException)
            {
                // Every BffApiErrorException is logged at warning level rather than as an error.
                Log.Warn("Service unavailable while loading global challenge data. Status 503: {ErrorMessage}", bffException.Message);
            }
            catch (System.Net.Http.HttpRequestException exception)
            {
                Log.Error(exception, "HTTP request failed during global challenge data retrieval: {ErrorMessage}", exception.Message);
            }
            catch (Exception exception)
            {
                // This catch-all comes last so the specific handlers above take precedence.
                // Exceptions from ConvertToModel or from an OnDataLoaded handler also end here,
                // and the method then returns null.
                Log.Error(exception, "Unexpected error while loading global challenge data: {ErrorMessage}", exception.Message);
            }

            // Reached after any caught failure, including cancellation, so callers cannot tell a
            // failure apart from a disabled feature: every one of these cases gives null.
            return null;
        }

        /// <summary>
        /// Unlike GetChallengeDataAsync, this has no feature-flag check and no separate
        /// cancellation catch, so a cancellation falls to the general handler and is logged as an
        /// error.
        /// </summary>
        public async Task ClaimRewardsAsync(CancellationToken ct = default)
        {
            try
            {
                await this.client.ClaimRewardsAsync(ct);
                // Only reached when the claim did not throw, so the claimed message never follows
                // a failed claim.
                this.messenger.PublishOnBackgroundThread(new GlobalChallengeRewardClaimedMessage());
            }
            catch (BffApiErrorException bffException)
            {
                Log.Warn("Service unavailable while claiming reward for global challenge. Status 503: {ErrorMessage}", bffException.Message);
            }
            catch (System.Net.Http.HttpRequestException exception)
            {
                Log.Error(exception, "HTTP request failed during reward claim for global challenge: {ErrorMessage}", exception.Message);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unexpected error occurred while claiming reward for global challenge: {ErrorMessage}", exception.Message);
            }
        }

        /// <summary>
        /// Takes no cancellation token and skips the feature-flag check; friendsOnly is passed
        /// straight to the client.
        /// </summary>
        public async Task<GlobalChallengeLeaderboardData> GetLeaderboardDataAsync(bool friendsOnly)
        {
            try
            {
                var response = await this.client.GetLeaderboardAsync(friendsOnly);
                return GlobalChallengeConverter.ConvertToModel(response);
            }
            catch (BffApiErrorException bffException)
            {
                Log.Warn("Service unavailable while loading global challenge leaderboard data. Status 503: {ErrorMessage}", bffException.Message);
            }
            catch (System.Net.Http.HttpRequestException exception)
            {
                Log.Error(exception, "HTTP request failed during global challenge leaderboard retrieval: {ErrorMessage}", exception.Message);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unexpected error while loading global challenge leaderboard data: {ErrorMessage}", exception.Message);
            }

            // A null result here means the load failed and the error has already been logged.
            return null;
        }
    }
}
