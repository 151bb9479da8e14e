/*
 * Edits the pace partner list kept in remote user settings, where each entry pairs a Kit number
 * with a Weight value. Every edit reads the current array, builds a new one, saves it through
 * SaveRemoteSettings and fires an analytics event that includes the route id. The event name
 * depends on inRide. The constructor starts LoadPacePartners without awaiting it, so BaseWkg and
 * BaseWeight stay 0 until the user profile arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route.PacePartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.UIToolkit.Common.Analytics;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.Training.PacePartnerRiders
{
    public sealed class PacePartnerManager
    {
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IUserProfileManager userProfileManager;
        public float BaseWkg;
        public float BaseWeight;
        public readonly int RouteId = -1;
        private readonly string pacePartnersManagementAnalyticsName;

        /// <summary>
        /// Raised only by GroupAdjustRiderPower calls flagged as external, carrying the direction
        /// of the change.
        /// </summary>
        public Action<bool> PacePartnersGroupAdjustedExternally;
        
        public PacePartnerManager(int routeIdToSet, bool inRide)
        {
            this.RouteId = routeIdToSet;
            this.pacePartnersManagementAnalyticsName = inRide
                ? "ride-partners/in-ride-management"
                : "ride-partners/pre-ride-management";
            
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            this.LoadPacePartners().AsyncCall();
        }

        public List<(int id, float wkg)> GetPacePartners()
        {
            var pps = userSettingsManager.GetRemoteSettings().PacePartners;
            return pps?.ToList();
        }

        public async Task<IUserProfile> LoadPacePartners()
        {
            var userProfile = await userProfileManager.GetUserAsync();

            BaseWeight = userProfile.Weight;
            BaseWkg = PacePartnerHelper.GetPacePartnerDefaultWkg(userProfile.Ftp, userProfile.Weight);

            return userProfile;
        }

        public void AddPacePartner()
        {
            var pps = userSettingsManager.GetRemoteSettings().PacePartners ?? Array.Empty<(int id, float wkg)>();
            var limit = PacePartnerRidersFactory.MaxCount;
            
            // A null PacePartners array is treated as empty.
            if (pps.Length >= limit)
            {
                return;
            }
            
            // Picks the smallest Kit number from 0 to limit-1 not yet in use; e.g. Kits 0 and 2
            // give 1. The length check above leaves one free while Kits are distinct and within
            // that range.
            int newPpId = Enumerable.Range(0, limit).First(i => pps.All(pp => pp.Kit != i));
            
            // The new partner copies the last entry's Weight, or BaseWkg when it is the first
            // partner.
            float newPpWkg = pps.Any()
                ? pps.Last().Weight
                : BaseWkg;
            
            pps = pps.Append((newPpId, newPpWkg)).ToArray();
                
            userSettingsManager.SaveRemoteSettings(s => s.PacePartners = pps);
            pacePartnersManagementAnalyticsName.Fire($"pace-partner-add/id/{newPpId}/wkg/{newPpWkg.ToString("F1", CultureInfo.InvariantCulture)}/routeId/{RouteId}");
        }

        public void GroupAdjustRiderPower(bool increase, bool isExternalCommand = false)
        {
            var pps = userSettingsManager.GetRemoteSettings().PacePartners;

            if (pps.IsNullOrEmpty())
            {
                return;
            }

            var updatedPps = new (int id, float wkg)[pps.Length];
            for (int i = 0; i < pps.Length; i++)
            {
                var pp = pps[i];

                // Each partner moves by 0.1, is rounded to one decimal and is clamped to 1..5.5.
                // So 5.5 increased becomes 5.6 and clamps back to 5.5, and 1.04 decreased becomes
                // 0.94, rounds to 0.9 and clamps to 1.
                float wkgTarget = increase ? pp.Weight + 0.1f : pp.Weight - 0.1f;
                wkgTarget = Mathf.Clamp(MathF.Round(wkgTarget, 1), 1, 5.5f);

                updatedPps[i] = (pp.Kit, wkgTarget);
            }

            userSettingsManager.SaveRemoteSettings(s => s.PacePartners = updatedPps);
            pacePartnersManagementAnalyticsName.Fire($"pace-partner-group-edit/{(increase ? "increase" : "decrease")}/routeId/{RouteId}");

            if (isExternalCommand)
            {
                PacePartnersGroupAdjustedExternally?.Invoke(increase);
            }
        }

        public void RemovePacePartner(int id)
        {
            var pps = userSettingsManager.GetRemoteSettings().PacePartners;
            var ppToRemove = pps.FirstOrDefault(pp => pp.Kit == id);

            // FirstOrDefault yields the default tuple when no Kit matches, which ends the call
            // without saving or firing an event.
            if (ppToRemove == default)
            {
                return;
            }

            pps = pps.Where(x => x.Kit != ppToRemove.Kit).ToArray();
            userSettingsManager.SaveRemoteSettings(s => s.PacePartners = pps);

            pacePartnersManagementAnalyticsName.Fire($"pace-partner-remove/id/{ppToRemove.Kit}/wkg/{ppToRemove.Weight.ToString("F1", CultureInfo.InvariantCulture)}/routeId/{RouteId}");
        }

        public void UpdateRiderPower(int id, float wkg)
        {
            var pps = userSettingsManager.GetRemoteSettings().PacePartners;
            var ppUpdated = pps.FirstOrDefault(pp => pp.Kit == id);

            // Rounds the request to one decimal and clamps it to 1..5.5 before comparing, so
            // asking for 3.04 for a partner already at 3.0 saves nothing.
            float guardedWkg = Mathf.Clamp(MathF.Round(wkg, 1), 1, 5.5f);
            
            if (ppUpdated == default || Mathf.Approximately(ppUpdated.Weight, guardedWkg))
            {
                return;
            }

            // Replaces only the matching entry and keeps every entry in its position.
            pps = pps.Select(x => x.Kit == id ? (id, guardedWkg) : x).ToArray();
            userSettingsManager.SaveRemoteSettings(s => s.PacePartners = pps);

            string wkgOld = ppUpdated.Weight.ToString("F1", CultureInfo.InvariantCulture);
            string wkgNew = guardedWkg.ToString("F1", CultureInfo.InvariantCulture);
            pacePartnersManagementAnalyticsName.Fire($"pace-partner-edit/id/{ppUpdated.Kit}/wkg-old/{wkgOld}/wkg-new/{wkgNew}/routeId/{RouteId}");
        }
    }
}
