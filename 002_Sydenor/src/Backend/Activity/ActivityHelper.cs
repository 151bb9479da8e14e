/*
 * Turns a series of samples into per-zone counts, percentages and whole-number percentages for a
 * user's zone list.
 */
using System.Collections.Generic;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.Activity
{
    public static class ActivityHelper
    {
        /// <summary>
        /// Each non-NaN sample adds one to the count of its zone, so the values are sample counts
        /// in zone order. Zones must hold at least one item once any non-NaN sample is present,
        /// since the fallback index is Count - 1.
        /// </summary>
        public static List<double> GetTimeInZones(IUserZoneItemsContainer zones, IEnumerable<double> samples)
        {
            double[] zoneTimes = new double[zones.Count];
            foreach (double sample in samples)
            {
                if (double.IsNaN(sample))
                {
                    continue;
                }

                int zoneIndex = GetZone(zones, sample);
                zoneTimes[zoneIndex]++;
            }
            return new List<double>(zoneTimes);
        }

        public static List<double> GetPercentTimeInZones(IUserZoneItemsContainer zones, IReadOnlyList<double> samples)
        {
            List<double> zoneTimes = GetTimeInZones(zones, samples);

            // When samples is empty or all NaN, sum stays 0 and every entry becomes NaN from 0/0.
            double sum = 0;
            foreach (double zoneTime in zoneTimes)
            {
                sum += zoneTime;
            }
            for (int i = 0; i < zoneTimes.Count; i++) 
            {
                zoneTimes[i] = 100 * (zoneTimes[i] / sum);
            }
            return zoneTimes;
        }

        public static List<int> GetIntegerPercentTimeInZones(IUserZoneItemsContainer zones, IReadOnlyList<double> samples) {
            List<double> zonesPercentage = GetPercentTimeInZones(zones, samples);
            double accumulate = 0;
            int[] result = new int[zonesPercentage.Count];
            // Walks from the last zone back, carrying each rounding residue into the next zone so
            // the totals stay near 100. For example, 33.3, 33.3, 33.4 gives 33 (residue 0.4), then
            // round(33.7) = 34 (residue -0.3), then round(33.0) = 33, a total of 100.
            for(int i = zonesPercentage.Count - 1; i >= 0; i--)
            {
                // NaN percentages from an empty or all-NaN input count as 0 here.
                double zonePercentage = double.IsNaN(zonesPercentage[i]) ? 0 : zonesPercentage[i];
                int rounded = (int)System.Math.Round(zonePercentage + accumulate);
                accumulate = zonePercentage + accumulate - rounded;
                result[i] = rounded;
            }
            return new List<int>(result);
        }

        /// <summary>
        /// Returns the first zone whose AbsMax is above value, else the last zone; with AbsMax 100,
        /// 140 and 170, a value of 120 gives 1 and a value of 200 gives 2.
        /// </summary>
        private static int GetZone(IUserZoneItemsContainer zones, double value)
        {
            for (int i = 0; i < zones.Count; i++)
            {
                if (value < zones.Items[i].AbsMax)
                {
                    return i;
                }
            }
            return zones.Count - 1;
        }
    }
}
