/*
 * Holds a sorted array of gear ratios without duplicates and lets callers find a ratio's index or
 * an index's ratio. Ratios closer together than the configured precision count as one gear, both
 * when the list is built and when IndexOf searches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Shifting.VirtualGearing
{
    public class VirtualGearManager : IVirtualGearManager
    {
        private readonly double[] gears;
        /// <summary>
        /// Treats values whose difference is strictly below the precision as equal; with a
        /// precision of 0, only normal ordering applies.
        /// </summary>
        private class PrecisionComparer : IComparer<double>
        {
            private readonly double precision;

            public PrecisionComparer(double precision)
            {
                this.precision = precision;
            }

            public int Compare(double x, double y)
            {
                if (Math.Abs(x - y) < precision)
                {
                    return 0;
                }

                return x.CompareTo(y);
            }
        }

        public VirtualGearManager(IEnumerable<double> gearRations, double gearRationPrecision)
        {
            if (gearRations == null)
            {
                throw new ArgumentNullException(nameof(gearRations));
            }

            if (!gearRations.Any())
            {
                throw new ArgumentException("Input gear ratios enumerable must nave at least one item", nameof(gearRations));
            }
            
            if (gearRationPrecision < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(gearRationPrecision), "Gear ratio precision must be non-negative");
            }
            
            GearRationPrecision = gearRationPrecision;
            gears = RemoveDuplicatesAndSort(gearRations, gearRationPrecision);
            // Counted after duplicates are removed, so it can be smaller than the input count;
            // every index check uses this count.
            GearsCount = GearRations.Count();
        }

        public int GearsCount { get; }
        public IEnumerable<double> GearRations => gears;
        public double GearRationPrecision { get; }

        public int IndexOf(double gearRatio)
        {
            // Binary search with the same tolerance: with precision 0.01 and 1.11 stored,
            // searching for 1.115 finds its index. A miss returns a negative number, the bitwise
            // complement of the insertion point, as Array.BinarySearch does.
            return Array.BinarySearch(gears, gearRatio, new PrecisionComparer(GearRationPrecision));
        }

        public double GearAtIndex(int index)
        {
            if (index < 0 || index >= GearsCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return gears[index];
        }

        private static double[] RemoveDuplicatesAndSort(IEnumerable<double> gearRations, double precision)
        {
            // The sorted set drops any ratio that the comparer finds equal to one already added
            // and keeps the first: with precision 0.01, the input 1.0, 1.005, 0.5 gives 0.5, 1.0.
            var set = new SortedSet<double>(new PrecisionComparer(precision));
            foreach (var gearRation in gearRations)
            {
                set.Add(gearRation);
            }

            return set.ToArray();
        }
    }
}
