/*
 * Decides whether to offer the in-app rating prompt and reports the user's answer. Availability is
 * fetched from the rating box API once, and only on mobile or in the editor. The returned status
 * then drives CanShow. Declining, rating or disallowing changes the local status immediately, so
 * the prompt stops being offered, and the first two also post the answer in the background.
 */
using ArApp.Bff.Client;
using ArApp.Bff.Model.Requests;
using ArApp.Bff.Model.Response;
using NLog;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.FeatureFlags;
using System;

namespace Sydenor.Backend.Ratebox
{
    public class RateboxManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IBffRateBoxClient rateboxClient;
        private readonly IFeatureFlagManager featureManager;

        /// <summary>
        /// Holds the status from the server or from the latest user action. CanShow is true only
        /// while it equals CanShow.
        /// </summary>
        private RateboxInfoStatus infoStatus;

        public RateboxManager(IBffRateBoxClient rateboxClient, IFeatureFlagManager featureManager)
        {
            this.rateboxClient = rateboxClient ?? throw new ArgumentNullException(nameof(rateboxClient));
            this.featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));
        }

        public async System.Threading.Tasks.Task CheckForAvailabilityAsync(System.Threading.CancellationToken ct = default)
        {
            // Other platforms never query, so the status stays at its starting value and CanShow
            // stays false.
            if (!Platform.IsMobile && !Platform.IsEditor)
            {
                return;
            }

            // Once any status other than None is stored, no further request is made.
            if (infoStatus != RateboxInfoStatus.None)
            {
                return;
            }

            try
            {
                RateboxInfoModel response = await rateboxClient.GetRateBoxInfo(ct);
                // After a failed request the status is unchanged, so the next call retries.
                infoStatus = response.Status;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Get Ratebox info request failed, cause: {Cause}", e.Message);
            }
        }

        public bool CanShow()
        {
            return infoStatus == RateboxInfoStatus.CanShow;
        }

        public void DeclineRating()
        {
            // The status is set before the request is sent, so CanShow turns false at once even if
            // posting fails.
            infoStatus = RateboxInfoStatus.Declined;
            // The request runs without being awaited, and its bool result is discarded. Failures
            // appear only in the log.
            TrySendInternalRatingAsync(new RateBoxRatingRequestBody { NotNow = true }).AsyncCall();
        }

        public void SendRating(int rating, string feedbackText = null)
        {
            infoStatus = RateboxInfoStatus.Rated;
            TrySendInternalRatingAsync(new RateBoxRatingRequestBody { Rating = rating, Feedback = feedbackText }).AsyncCall();
        }

        public void DisallowShow()
        {
            // Only hides the prompt locally, and nothing is sent to the server.
            infoStatus = RateboxInfoStatus.Rated;
        }

        private async System.Threading.Tasks.Task<bool> TrySendInternalRatingAsync(RateBoxRatingRequestBody ratingBody)
        {
            try
            {
                _ = await rateboxClient.RateBoxRating(ratingBody);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Post Ratebox rating request failed, cause: {Cause}", e.Message);
            }

            return false;
        }
    }
}
