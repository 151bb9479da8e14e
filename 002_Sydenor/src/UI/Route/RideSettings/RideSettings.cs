/*
 * Holds one route's ride configuration while it is edited on the ride settings screen. It also
 * offers derived checks: how many partners will ride along, and whether the ghost-rider count and
 * reality level sit at either end of their allowed value lists.
 */
using Sydenor.Backend.Route.VirtualPartner;
using System;
using System.Collections.Generic;
using UnityEngine;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Route.RideSettings
{
    public class RideSettings
    {
        public int RouteId { get; set; }
        public bool IsArRoute { get; set; }
        public bool IsVideoRoute { get; set; }
        public int GhostRidersCount { get; set; }
        public float RealityLevel { get; set; }
        public TimeSpan PersonalRecord { get; set; }
        public (int pacerId, float pace)[] PacePartners { get; set; }
        public List<VirtualPartnerData> VirtualPartners { get; set; }
        public bool DraftingEnabled { get; set; }
        public bool AutopauseEnabled { get; set; }
        public bool RouteSegmentsEnabled { get; set; }
        public bool WarmupCooldownEnabled { get; set; }
        public bool PersonalRecordComparisonEnabled { get; set; }
        /// <summary>
        /// Null lists count as zero, and the personal-record rider adds one. E.g. 2 virtual
        /// partners, 1 pace partner and a 00:30:00 record with comparison on give 4.
        /// </summary>
        public int PartnersCount => (VirtualPartners?.Count ?? 0) + (PacePartners?.Length ?? 0) + (EnhanceWithPr ? 1 : 0);
        /// <summary>
        /// The personal-record rider counts only when the record is positive, so a zero TimeSpan
        /// adds nothing even with comparison enabled.
        /// </summary>
        private bool EnhanceWithPr => PersonalRecord.TotalSeconds > 0 && PersonalRecordComparisonEnabled;

        /// <summary>
        /// These compare against the first and last entries of the list the controller steps
        /// through, so they tell when a decrease or increase would be clamped.
        /// </summary>
        public bool IsLowestGhostRidersCount => GhostRidersCount == UserSettingsDataLocal.GhostRiderCountValues[0];
        public bool IsHighestGhostRidersCount => GhostRidersCount == UserSettingsDataLocal.GhostRiderCountValues[^1];

        /// <summary>
        /// Approximately is used because the levels are floats, and a level of 1 is taken as the
        /// default.
        /// </summary>
        public bool IsDefaultRealityLevel => Mathf.Approximately(RealityLevel, 1f);
        public bool IsLowestRealityLevel => Mathf.Approximately(RealityLevel, UserSettingsDataRemote.RealityLevels[0]);
        public bool IsHighestRealityLevel => Mathf.Approximately(RealityLevel, UserSettingsDataRemote.RealityLevels[^1]);
    }
}
