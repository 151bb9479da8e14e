/*
 * Splits riders into clusters along the route by recursively dividing a list whose first rider in
 * each span is treated as its front, so the list is expected in descending RouteDistance. A span
 * is split at the largest gap between neighbours when that gap exceeds MaxRidersGap, otherwise at
 * its distance midpoint when it is longer than MaxClusterSize, and otherwise becomes one cluster.
 * The filtered list is a reused field, so one instance should not run Cluster concurrently.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Used for splitting Riders into Clusters.
    /// </summary>
    public class RidersClustering
    {
        #region Fields

        private double maxRidersGap;
        private double maxClusterSize;
        private readonly List<IRouteRider> localRiders = new();

        #endregion

        #region Constructors

        public RidersClustering(double maxRidersGap, double maxClusterSize)
        {
            this.maxRidersGap = maxRidersGap;
            this.maxClusterSize = maxClusterSize;
        }

        #endregion

        #region Properties
        
        public double MaxRidersGap
        {
            get => maxRidersGap;
            set => maxRidersGap = value;
        }
        
        public double MaxClusterSize
        {
            get => maxClusterSize;
            set => maxClusterSize = value;
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Split bunch of Riders into Clusters
        /// </summary>
        public void Cluster(List<IRouteRider> riders, HashSet<int> excludedRiders, List<RidersCluster> clusters)
        {
            // Keeps the input order while dropping excluded ids and riders already at the finish.
            localRiders.Clear();
            
            foreach (var rider in riders)
            {
                if (excludedRiders.Contains(rider.Id) || rider.IsAtFinish)
                    continue;
                
                localRiders.Add(rider);
            }
            
            // The caller's list is cleared and filled with the result.
            clusters.Clear();
            ClusterRecursive(localRiders, 0, localRiders.Count, clusters);
        }


        /// <summary>
        /// A length of 0 adds nothing; a length of 1 adds a zero-size cluster for that rider.
        /// </summary>
        private void ClusterRecursive(List<IRouteRider> riders, int start, int length, List<RidersCluster> clusters)
        {
            if (length <= 0)
                return;

            if (length == 1)
            {
                clusters.Add(new RidersCluster(riders[start]));
                return;
            }

            var end = start + length - 1;
            var gap = riders[start].RouteDistance - riders[end].RouteDistance;
            var maxGap = FindMaxGap(riders, start, length, out var maxIndex);

            // Example with distances 500, 490, 300, 295 and a gap limit of 50: the largest gap is
            // 190 before index 2, giving spans 500, 490 and 300, 295.
            if (maxGap > maxRidersGap)
            {
                ClusterRecursive(riders, start, maxIndex - start, clusters);
                ClusterRecursive(riders, maxIndex, end - maxIndex + 1, clusters);
                return;
            }

            // No gap is too large but the span is too long, so it is halved by distance.
            if (gap > maxClusterSize)
            {
                var mid = FindMidIndex(riders, start, end);
                ClusterRecursive(riders, start, mid - start, clusters);
                ClusterRecursive(riders, mid, end - mid + 1, clusters);
                return;
            }

            // The rear rider sets MinDistance and the front rider sets MaxDistance and FirstRider.
            clusters.Add(new RidersCluster(length, riders[end].RouteDistance, riders[start].RouteDistance, riders[start]));
        }


        /// <summary>
        /// Returns the first index after start below the center distance, or end. Example 100, 80,
        /// 60, 0: center 50, indexes 1 and 2 stay above it, so end 3 is returned and the split is
        /// 100, 80, 60 and 0. Both halves always hold at least one rider.
        /// </summary>
        private static int FindMidIndex(List<IRouteRider> riders, int start, int end)
        {
            var center = (riders[start].RouteDistance + riders[end].RouteDistance) / 2;

            for (var index = start + 1; index < end; index++)
            {
                if (riders[index].RouteDistance < center)
                {
                    return index;
                }
            }

            return end;
        }

        /// <summary>
        /// The index returned is the rider after the gap, so the left span ends just before it;
        /// ties keep the earliest gap because of the strict comparison.
        /// </summary>
        private static double FindMaxGap(List<IRouteRider> riders, int start, int length, out int index)
        {
            double max = double.MinValue;
            var maxIndex = -1;

            for (var i = start + 1; i < start + length; i++)
            {
                var next = riders[i - 1];
                var current = riders[i];

                var gap = next.RouteDistance - current.RouteDistance;

                if (gap > max)
                {
                    max = gap;
                    maxIndex = i;
                }
            }

            index = maxIndex;
            return max;
        }

        #endregion
    }
}
