/*
 * Holds the riders of a ride by id and in race order. Each Update resorts them and numbers the
 * visible ones. It then groups the others into clusters along the route, and in multiplayer it
 * recomputes the priority set, firing events for riders that enter or leave it. AddRider and
 * RemoveRider keep the map, the sorted list and the priority set in step and raise their own
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Settings;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Keeps the riders of a ride in race order each frame: their net ranks, the clusters shown
    /// as pins on the route profile and, in multiplayer, the priority riders shown in full.
    /// </summary>
    public class RidersUpdateResolver
    {
        /// <summary>
        /// Lookup by id; sortedRiders holds the same riders in the order of the last Update, with
        /// riders added since then at the end.
        /// </summary>
        private readonly Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();
        private readonly List<IRouteRider> sortedRiders = new List<IRouteRider>();
        private readonly List<RidersCluster> sortedCluster = new List<RidersCluster>();
        private HashSet<int> priorityRiderIds = new HashSet<int>();

        public RidersUpdateResolver(TrainingScreenSettings settings)
        {
            CanUsePriorityRiders = settings?.MultiplayerServerInfo != null;
        }

        public event Action<IRider> RiderAdded;
        public event Action<int> RiderRemoved;
        public event Action<IRider> PriorityRiderAdded;
        public event Action<int> PriorityRiderRemoved;

        public bool CanUsePriorityRiders { get; set; }
        public bool AllowStartOrder { get; set; }
        public PriorityRidersResolver PriorityRidersResolver { get; } = new PriorityRidersResolver();
        public int MainRiderId { get; private set; } = -1;
        public int NetRankRiderCount { get; private set; }

        /// <summary>How many pins fit on the route profile; the riders are grouped into that many stretches of route.</summary>
        public float PinOnProfileCount { get; set; } = 20;

        public IReadOnlyList<IRouteRider> SortedRiders => sortedRiders;
        public IReadOnlyList<RidersCluster> SortedCluster => sortedCluster;
        public IEnumerable<IRouteRider> PriorityRiders => sortedRiders.Where(r => priorityRiderIds.Contains(r.Id));

        public void AddRider(IRouteRider rider)
        {
            // A null rider or an id already present is ignored and raises no event.
            if (rider == null || riders.ContainsKey(rider.Id)) return;
            riders[rider.Id] = rider;
            sortedRiders.Add(rider);
            RiderAdded?.Invoke(rider);
        }

        public void RemoveRider(int riderId)
        {
            if (!riders.Remove(riderId)) return;
            sortedRiders.RemoveAll(r => r.Id == riderId);
            // The priority removal is announced before the rider's own removal.
            if (priorityRiderIds.Remove(riderId)) PriorityRiderRemoved?.Invoke(riderId);
            RiderRemoved?.Invoke(riderId);
        }

        public IRouteRider GetRider(int riderId) => riders.TryGetValue(riderId, out var rider) ? rider : null;

        public IRouteRider GetRiderWithFirebaseUid(string firebaseUid)
            => string.IsNullOrEmpty(firebaseUid) ? null : sortedRiders.FirstOrDefault(r => r.FirebaseUid == firebaseUid);

        /// <summary>Finished riders first by finish time, then the others by distance ridden, furthest first.</summary>
        public static void SortRiders(List<IRouteRider> list)
        {
            // Example: A finished at 3600 s, B finished at 3500 s, C is at 12 km and D is at 15
            // km; they sort as B, A, D, C.
            list.Sort((a, b) => a.IsAtFinish != b.IsAtFinish ? (a.IsAtFinish ? -1 : 1)
                : a.IsAtFinish ? a.FinishTime.CompareTo(b.FinishTime)
                : b.RouteDistance.CompareTo(a.RouteDistance));
        }

        public void Update(int mainRiderId, int leaderId, bool hideSegmentRiders, IEnumerable<int> shownRiderIds = null)
        {
            MainRiderId = mainRiderId;
            SortRiders(sortedRiders);
            var rank = 0;
            // Hidden riders get no new rank and keep whatever NetRank they had; with five riders
            // and one hidden, ranks run 1 to 4 and NetRankRiderCount is 4.
            foreach (var rider in sortedRiders.Where(r => !r.HiddenInRiderListViews))
                rider.NetRank = ++rank;
            NetRankRiderCount = rank;
            UpdateClusters();
            if (CanUsePriorityRiders) UpdatePriorityRiders(leaderId, shownRiderIds);
        }

        private void UpdateClusters()
        {
            sortedCluster.Clear();
            var main = GetRider(MainRiderId);
            // The route length comes from the main rider, else from the first sorted rider, else
            // it is 0; with a span of 0, only riders at exactly the group leader's distance share
            // a cluster.
            var length = main?.Route?.Length ?? sortedRiders.FirstOrDefault()?.Route?.Length ?? 0;
            var span = PinOnProfileCount > 0 ? length / PinOnProfileCount : 0;
            List<IRouteRider> group = null;
            foreach (var rider in sortedRiders.Where(r => r.Id != MainRiderId && !r.HiddenInRiderListViews))
            {
                // Distance is measured from the group's first rider, not its last. With a 1000 m
                // span, riders at 5000, 4300 and 3900 m form the groups {5000, 4300} and {3900}.
                if (group != null && group[0].RouteDistance - rider.RouteDistance <= span)
                {
                    group.Add(rider);
                    continue;
                }

                AddCluster(group);
                group = new List<IRouteRider> { rider };
            }

            AddCluster(group);
        }

        private void AddCluster(List<IRouteRider> group)
        {
            if (group == null) return;
            // A lone rider makes a single-rider cluster; a group passes its size, its back and
            // front distances, and its front rider.
            sortedCluster.Add(group.Count == 1 ? new RidersCluster(group[0])
                : new RidersCluster(group.Count, group[group.Count - 1].RouteDistance, group[0].RouteDistance, group[0]));
        }

        private void UpdatePriorityRiders(int leaderId, IEnumerable<int> shownRiderIds)
        {
            var ids = PriorityRidersResolver.Resolve(sortedRiders, GetRider(MainRiderId), leaderId, shownRiderIds);
            // Ids dropped from the priority set are cleared and announced before new ones are
            // added; IsPriorityRider is reset only on riders still held.
            foreach (var id in priorityRiderIds.Where(id => !ids.Contains(id)).ToList())
            {
                if (riders.TryGetValue(id, out var rider)) rider.IsPriorityRider = false;
                PriorityRiderRemoved?.Invoke(id);
            }

            var added = ids.Where(id => !priorityRiderIds.Contains(id)).ToList();
            priorityRiderIds = ids;
            foreach (var id in added)
            {
                // Resolve must return only ids of riders held here; an unknown id throws
                // KeyNotFoundException.
                var rider = riders[id];
                rider.IsPriorityRider = true;
                PriorityRiderAdded?.Invoke(rider);
            }
        }
    }
}
