using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Picks the riders worth showing in full: the main rider and the leader, then the riders
    /// nearest to the main rider, at most BinCapacity per BinLength metres of route and
    /// MaximumRiderCount in all. Riders already shown keep their place first, so the choice is stable.
    /// </summary>
    public class PriorityRidersResolver
    {
        public int MaximumRiderCount { get; set; } = 50;
        public double BinLength { get; set; } = 5;
        public int BinCapacity { get; set; } = 5;

        public HashSet<int> Resolve(IReadOnlyList<IRouteRider> riders, IRouteRider mainRider, int leaderId, IEnumerable<int> shownRiderIds)
        {
            var result = new HashSet<int>();
            if (mainRider != null) result.Add(mainRider.Id);
            if (leaderId >= 0 && riders.Any(r => r.Id == leaderId)) result.Add(leaderId);
            var shown = new HashSet<int>(shownRiderIds ?? Enumerable.Empty<int>());
            var mainDistance = mainRider?.RouteDistance ?? 0;
            var bins = new Dictionary<long, int>();
            foreach (var rider in riders.Where(r => !result.Contains(r.Id))
                         .OrderBy(r => shown.Contains(r.Id) ? 0 : 1)
                         .ThenBy(r => Math.Abs(r.RouteDistance - mainDistance)))
            {
                if (result.Count >= MaximumRiderCount) break;
                var bin = (long)Math.Floor((rider.RouteDistance - mainDistance) / Math.Max(BinLength, 0.001));
                bins.TryGetValue(bin, out var count);
                if (count >= BinCapacity) continue;
                bins[bin] = count + 1;
                result.Add(rider.Id);
            }

            return result;
        }
    }
}
