/*
 * Seeds a user's pace partner list once the mandatory user data has loaded, unless remote settings
 * already hold one. Each default partner is a tuple of its index and a power-to-weight value
 * derived from the profile's FTP and weight. How many are created depends on trial status, which
 * uses a feature flag, or otherwise on the locally stored ghost rider count. Saving writes the
 * list to remote settings and then rewrites the local ghost rider count. GetResetPacePartners
 * builds the same list without saving it; outside trial it is empty.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using UnityEngine;

namespace Sydenor.Backend.Route.PacePartner
{
    public class PacePartnersDefaultSettingProvider : EventAggregatorSubscriber, IHandle<UserMandatoryDataLoadedMessage>
    {
        private readonly IUserProfileManager userProfileManager;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;

        public PacePartnersDefaultSettingProvider(
            IUserProfileManager userProfileManager,
            IFeatureFlagManager featureFlagManager,
            IUserSettingsManager userSettingsManager,
            IUserSubscriptionManager userSubscriptionManager)
        {
            this.userProfileManager = userProfileManager;
            this.featureFlagManager = featureFlagManager;
            this.userSettingsManager = userSettingsManager;
            this.userSubscriptionManager = userSubscriptionManager;
        }

        /// <summary>
        /// Resets pace partner to defaults
        /// </summary>
        public (int, float)[] GetResetPacePartners()
        {
            return GetDefaultPacePartners(reset: true);
        }

        /// <summary>
        /// Generates default pace partners based on profile FTP and configured count.
        /// </summary>
        private (int, float)[] GetDefaultPacePartners(bool reset = false)
        {
            var localSettings = userSettingsManager.GetLocalSettings();
            int pacePartnerCount;
            // Null-conditional access with == true treats a missing manager or subscription as not
            // in trial.
            if (userSubscriptionManager?.UserSubscription?.IsInTrial == true)
            {
                pacePartnerCount = featureFlagManager.GetInt(FeatureFlag.DefaultPacePartnersCount);
            }
            else
            {
                // A reset outside trial yields an empty array instead of reading the local count.
                pacePartnerCount = reset ? 0 : localSettings.GhostRiderCount;
            }

            var profile = userProfileManager.GetUser();
            // Throws if the profile weight is zero or negative.
            var wkg = PacePartnerHelper.GetPacePartnerDefaultWkg(profile.Ftp, profile.Weight);

            var pacePartners = new List<(int, float)>();
            for (var i = 0; i < pacePartnerCount; ++i)
            {
                pacePartners.Add((i, wkg));
            }

            return pacePartners.ToArray();
        }

        private void SavePacePartnerSetting((int, float)[] pacePartners)
        {
            userSettingsManager.SaveRemoteSettings(s => s.PacePartners = pacePartners);
            if (userSubscriptionManager?.UserSubscription?.IsInTrial == true)
            {
                // In trial, an empty partner list sets three local ghost riders; any partners set
                // zero.
                var numOfGhostRiders = pacePartners.Length == 0 ? 3 : 0;
                userSettingsManager.SaveLocalSettings(s => s.GhostRiderCount = numOfGhostRiders);
            }
            else
            {
                userSettingsManager.SaveLocalSettings(s => s.GhostRiderCount = 0);
            }
        }

        /// <summary>
        /// Initializes default pace partner settings on new user if not already set.
        /// </summary>
        void IHandle<UserMandatoryDataLoadedMessage>.Handle(UserMandatoryDataLoadedMessage message)
        {
            // Only initialize if not already set
            var remote = userSettingsManager.GetRemoteSettings();
            // An existing list, even an empty one, counts as set, so a user who cleared all
            // partners is not reseeded.
            if (remote != null && remote.PacePartners != null)
            {
                return;
            }

            SavePacePartnerSetting(GetDefaultPacePartners());
        }
    }
}
