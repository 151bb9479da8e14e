/*
 * Turns a raw list of gear ratios into a sorted, duplicate-free array and answers index lookups
 * against it. One precision-aware comparer decides both which values count as duplicates and what
 * IndexOf finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Shifting
{
    public class VirtualGearManager : IVirtualGearManager 
    {
        private readonly double[] gears;

        public VirtualGearManager(IEnumerable<double> gearRations, double gearRationPrecision)
        {
            GearRationPrecision = gearRationPrecision;
            gears = RemoveDuplicatesAndSort(gearRations, gearRationPrecision);
            GearsCount = GearRations.Count();
        }

        public int GearsCount { get; }

        public IEnumerable<double> GearRations => gears;

        public double GearRationPrecision { get; }

        public int IndexOf(double gearRatio)
        {
            // Returns the index of a gear within precision of the value, otherwise a negative
            // number, the bitwise complement of the insertion point. With the default table and
            // 0.01, IndexOf(0.995) returns 2 because 0.995 - 0.99 = 0.005 < 0.01.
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
            // A value within precision of one already added is rejected, so the first of two near
            // ratios wins: adding 1.00 then 1.005 keeps 1.00.
            var uniqueSortedValues = new SortedSet<double>(new PrecisionComparer(precision));
            foreach (var value in gearRations)
            {
                uniqueSortedValues.Add(value);
            }

            return uniqueSortedValues.ToArray();
        }
        
        private class PrecisionComparer : IComparer<double>
        {
            private readonly double precision;

            public PrecisionComparer(double precision)
            {
                this.precision = precision;
            }

            public int Compare(double x, double y)
            {
                // Values closer than precision compare equal; all others fall back to plain
                // numeric order.
                if (Math.Abs(x - y) < precision)
                {
                    return 0;
                }
                else
                {
                    return x.CompareTo(y);
                }
            }
        }
    }
}
