/*
 * Tracks whether the user rides on free meters or a daily pass, and counts meters ridden against
 * the free-meter allowance. The two TryRefresh methods read their state from the subscription
 * client, and any failure sets that state to not granted. A ride calls PrepareTraining, then
 * UpdateTraining with growing distances, then FinishTraining. FinishTraining queues the ride's
 * meters in pendingMeters and reports them. sentMeters and pendingMeters keep meters already
 * reported during the ride apart from those still waiting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.User.Subscription;

namespace Sydenor.Backend.User.ReverseTrial
{
    /// <summary>
    /// Free meters (reverse trial) and daily pass state of the user, as the back end reports them.
    /// Nothing is granted until a refresh succeeds; meters ridden are subtracted on the back end.
    /// </summary>
    public class ReverseTrialManager : IUserDataLoader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly IBffSubscriptionClient bffSubscriptionClient;

        /// <summary>
        /// The free meters the server last reported, before anything still pending is subtracted.
        /// </summary>
        private int serverMetersAvailable;
        /// <summary>
        /// Meters of the current ride that were already sent or moved into pendingMeters.
        /// </summary>
        private int sentMeters;
        /// <summary>
        /// Meters ridden but not yet accepted by a successful send. They are kept across rides
        /// until a send succeeds.
        /// </summary>
        private int pendingMeters;

        public bool IsInFreeMetersState { get; private set; }
        public bool IsInDailyPassState { get; private set; }
        public long DailyPassRemainingSeconds { get; private set; }
        public int TotalMetersAvailable { get; private set; }
        public int MetersRidden { get; private set; }
        public int MetersAvailable => TotalMetersAvailable - MetersRidden;
        public bool IsDistanceRiddenUpToDate => pendingMeters == 0;
        /// <summary>
        /// False only in the free-meters state with no daily pass and no meters left. For example,
        /// 800 total and 800 ridden gives false.
        /// </summary>
        public bool CanContinueRiding => IsInDailyPassState || !IsInFreeMetersState || MetersAvailable > 0;

        public ReverseTrialManager(IUserSubscriptionManager userSubscriptionManager, IBffSubscriptionClient bffSubscriptionClient)
        {
            this.userSubscriptionManager = userSubscriptionManager ?? throw new ArgumentNullException(nameof(userSubscriptionManager));
            this.bffSubscriptionClient = bffSubscriptionClient ?? throw new ArgumentNullException(nameof(bffSubscriptionClient));
        }

        public bool WaitForDataInit => true;

        /// <summary>
        /// The start-up screens read both states, so they are loaded with the user's data.
        /// </summary>
        public async Task DataInit(CancellationToken ct)
        {
            // Both refresh methods catch every exception, so DataInit always completes, and a
            // failed refresh leaves its state as not granted.
            await TryRefreshIsInFreeMetersAsync();
            await TryRefreshIsInDailyPassAsync();
        }

        public async Task<bool> TryRefreshIsInDailyPassAsync()
        {
            try
            {
                var pass = await bffSubscriptionClient.GetDailyPassAsync();
                // An inactive pass, or one with zero seconds left, counts as no pass, and the
                // seconds are set to zero.
                IsInDailyPassState = pass != null && pass.IsActive && pass.RemainingSeconds > 0;
                DailyPassRemainingSeconds = IsInDailyPassState ? pass.RemainingSeconds : 0;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Daily pass refresh has failed");
                IsInDailyPassState = false;
                DailyPassRemainingSeconds = 0;
            }

            return IsInDailyPassState;
        }

        public async Task<bool> TryRefreshIsInFreeMetersAsync()
        {
            try
            {
                var trial = await bffSubscriptionClient.GetReverseTrialAsync();
                IsInFreeMetersState = trial != null && trial.IsInFreeMeters;
                serverMetersAvailable = IsInFreeMetersState ? trial.MetersAvailable : 0;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Reverse trial refresh has failed");
                IsInFreeMetersState = false;
                serverMetersAvailable = 0;
            }

            return IsInFreeMetersState;
        }

        /// <summary>
        /// Starts a ride: meters not yet reported from earlier rides are taken off what the back end allows.
        /// </summary>
        public void PrepareTraining()
        {
            MetersRidden = 0;
            sentMeters = 0;
            // With 1000 meters from the server and 200 still pending, the ride may use 800. The
            // value never goes below zero.
            TotalMetersAvailable = Math.Max(0, serverMetersAvailable - pendingMeters);
        }

        public void UpdateTraining(double time, double distance)
        {
            // Keeps the highest distance seen, so a smaller reading does not lower the count. The
            // distance is truncated to whole meters.
            MetersRidden = Math.Max(MetersRidden, (int)distance);
        }

        public void FinishTraining(double distance)
        {
            UpdateTraining(0, distance);
            // Only the part not already sent during the ride is queued. Ridden 300 with 100 sent
            // adds 200.
            pendingMeters += MetersRidden - sentMeters;
            sentMeters = MetersRidden;
            TrySendDistanceRiddenAsync(false).AsyncCall();
        }

        /// <summary>
        /// Reports the meters not yet sent; duringTraining also takes those of the running ride.
        /// </summary>
        public async Task<bool> TrySendDistanceRiddenAsync(bool duringTraining)
        {
            // Outside a ride, only pending meters are sent. During a ride, the ride's unsent
            // meters are added.
            int rideMeters = duringTraining ? MetersRidden - sentMeters : 0;
            int meters = pendingMeters + rideMeters;
            if (meters <= 0)
            {
                return true;
            }

            try
            {
                var trial = await bffSubscriptionClient.SendDistanceRiddenAsync(meters);
                // Removes only the pending part of the send. With pending 50 and ride 200, 250 is
                // sent; pending becomes 0 and sentMeters rises by 200.
                pendingMeters -= meters - rideMeters;
                sentMeters += rideMeters;
                if (trial != null)
                {
                    // serverMetersAvailable is updated here, but TotalMetersAvailable changes only
                    // at the next PrepareTraining.
                    serverMetersAvailable = trial.IsInFreeMeters ? trial.MetersAvailable : 0;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Sending the ridden distance has failed [meters: {Meters}]", meters);
                // On failure, the ride's unsent meters move into pending and count as sent, so
                // FinishTraining does not queue them again. With pending 50 and ride 200, pending
                // becomes 250.
                pendingMeters += rideMeters;
                sentMeters += rideMeters;
                return false;
            }
        }
    }
}
