/*
 * Plain data holder for one ride's options: the route, ghost rider and virtual partner counts,
 * reality level, personal record and whether to compare against it, ride mode, and AI buddy
 * difficulty.
 */
using System;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    public class RideSettings
    {
        public RouteOverview RouteOverview { get; set; }
        public int GhostRidersCount { get; set; }
        public float RealityLevel { get; set; }
        public TimeSpan PersonalRecord { get; set; }
        public int VirtualPartnersCount { get; set; }
        public bool PersonalRecordComparisonEnabled { get; set; }
        public RideMode RideMode { get; set; }
        public EtaRidersDifficulty AIBuddyMode { get; set; }
    }
}
