/*
 * Collects the activity data fetched for each virtual partner and tracks whether that collection
 * is complete. Every call to Add stores its pair, but a null activity or a repeated partner marks
 * the whole result invalid for good. Data exposes only the entries that have activity data.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.VirtualPartner;

namespace Sydenor.Backend.Training.Riders.VirtualPartner
{
    public class VirtualPartnerResult
    {
        private readonly ConcurrentDictionary<VirtualPartnerData, VirtualPartnerActivityContractData>
            partnerDataAndActivities = new ConcurrentDictionary<VirtualPartnerData, VirtualPartnerActivityContractData>();

        /// <summary>
        /// Builds a new dictionary on every access, so callers get a snapshot that later Add calls
        /// do not change.
        /// </summary>
        public Dictionary<VirtualPartnerData, VirtualPartnerActivityContractData> Data =>
            partnerDataAndActivities.Where(k => k.Value != null).ToDictionary(k => k.Key, k => k.Value);

        public bool IsValid { get; private set; } = true;

        public void Add(VirtualPartnerData partnerData, VirtualPartnerActivityContractData activityApiData)
        {
            if (activityApiData == null)
            {
                IsValid = false;
            }

            // A repeated partner keeps its first value; the new activity data is discarded.
            if (!partnerDataAndActivities.TryAdd(partnerData, activityApiData))
            {
                IsValid = false;
            }
        }
    }
}
