/*
 * Keeps an editable list of front/rear gear pairs, built from a default table on first use. Every
 * add re-sorts the list with GearData's own comparison, and the same comparison decides what
 * counts as a duplicate.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.DeviceSet
{
    public class GearSet
    {
        /// <summary>
        /// Stays null until first touched; Gears, AddGear and RemoveGear each fill it with the
        /// defaults before use, so the defaults are built once.
        /// </summary>
        private List<GearData> gears;

        /// <summary>
        /// Returns the live list rather than a copy, so callers see later adds and removes.
        /// </summary>
        public IEnumerable<GearData> Gears => gears ??= DefaultGears();

        private const double gearsEpsilon = 0.01;

        /// <summary>
        /// Builds a fresh list on every call, 23 entries in all: one with front 53, nine with front
        /// 50 and thirteen with front 34; it is sorted before it is returned.
        /// </summary>
        public static List<GearData> DefaultGears()
        {
            var gears = new List<GearData>
            {
                new GearData
                {
                    Front = 53,
                    Rear = 11,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 10,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 11,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 12,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 13,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 14,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 15,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 17,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 19,
                },

                new GearData
                {
                    Front = 50,
                    Rear = 23,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 11,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 12,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 13,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 14,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 15,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 17,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 19,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 21,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 23,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 25,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 27,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 30,
                },

                new GearData
                {
                    Front = 34,
                    Rear = 34,
                }
            };
            
            // Sort without a comparer uses GearData's default comparison, so the stored order is
            // whatever GearData defines, not the order written above.
            gears.Sort();
            return gears;
        }

        public bool AddGear(GearData gear)
        {
            gears ??= DefaultGears();

            // Duplicates are found by CompareTo returning 0, not by Equals; a rejected gear leaves
            // the list unchanged and returns false.
            if (gears.Any(g => g.CompareTo(gear) == 0))
            {
                return false;
            }

            gears.Add(gear);
            // Re-sorting after every add keeps the same order DefaultGears produces.
            gears.Sort();
            return true;
        }

        public void RemoveGear(GearData gear)
        {
            gears ??= DefaultGears();
            // List.Remove matches by Equals, removes only the first match and does nothing if the
            // gear is absent; removal keeps the order, so no re-sort is needed.
            gears.Remove(gear);
        }
    }
}
