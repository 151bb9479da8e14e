/*
 * Keeps a list of split results ordered by time and ranks a new time against it. InsertSplitResult
 * places a result by binary search on Time. GetSplitRank either counts faster times in an online
 * race, or walks the list in time order using each result's Position and whether neighbouring
 * positions are consecutive. A negative rank marks a place that cannot be determined exactly and
 * carries the position to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Training.Splits
{
    public static class SplitsHelper
    {
        /// <summary>
        /// Returns the index used, or -1 for a null list. For times 10, 20, 30, a result with time
        /// 25 gets ~(-3) = 2 and lands between 20 and 30; an equal time goes at the matched index,
        /// ahead of that entry.
        /// </summary>
        public static int InsertSplitResult(List<UserSplitResultData> sortedResults, UserSplitResultData result)
        {
            if (sortedResults == null)
            {
                return -1;
            }

            if (sortedResults.Count == 0)
            {
                sortedResults.Add(result);
                return 0;
            }

            // Get the index of where to insert the new split result
            int insertAt = sortedResults.BinarySearch(result, new UserSplitResultDataTimeComparator());

            if (insertAt < 0)
            {
                insertAt = ~insertAt;
            }

            sortedResults.Insert(insertAt, result);
            return insertAt;
        }


        /// <summary>
        /// Expects results ordered by time. Outside race mode it returns 0 for a null list and 1
        /// for an empty one.
        /// </summary>
        public static int GetSplitRank(double time, List<UserSplitResultData> results, bool onlineRace = false)
        {
            if (onlineRace)
            {
                return GetRaceRank(time, results);
            }

            if (results == null)
            {
                return 0;
            }

            foreach (UserSplitResultData r in results)
            {
                // The first result slower than the new time decides the rank: the new time takes
                // that result's place.
                if (time < r.Time.TotalSeconds)
                {
                    if (CheckContinuousRank(r, results.ToArray()))
                    {
                        int rank = r.Position;
                        // Positions of 0 or below are reported as rank 1.
                        return rank > 0 ? rank : 1;
                    }

                    // For positions 1, 2, 5 where the first slower result is at 5, its predecessor
                    // holds 2 instead of 4, so the result is -2.
                    return -GetPreviousRank(r, results.ToArray()); // Indeterminate ranking - another user takes precedent
                }
            }

            if (results.Count() > 0)
            {
                // Ranking after the last entry is exact only if its position is under 100 and
                // contiguous; positions 1, 2, 3 give 4, which is Count + 1.
                if (results.Last().Position < 100 && CheckContinuousRank(results.Last(), results.ToArray()))
                {
                    return results.Count() + 1; //time is greater than all others
                }

                return -results.Last().Position; // Indeterminate ranking - another user takes precedent
            }

            return 1; //No splits found for the current user - then you are first!
        }

        private static int GetRaceRank(double time, IEnumerable<UserSplitResultData> results)
        {
            if (results == null)
            {
                return 1;
            }

            // For a time of 25 against sorted times 10, 20, 30, the search returns ~2, giving rank
            // 3; a time equal to an existing one gets that entry's index plus 1.
            var index = Array.BinarySearch(results.OrderBy(r => r.Time.TotalSeconds).Select(r => r.Time.TotalSeconds).ToArray(), time);

            return (index < 0 ? ~index : index) + 1;
        }

        private static bool CheckContinuousRank(UserSplitResultData result, UserSplitResultData[] results)
        {
            // A lone result counts as consecutive, since there is no neighbour to compare.
            if (results.Length == 1)
            {
                return true;
            }

            int index = Array.IndexOf(results, result);
            int pos = result.Position;
            if (index > 0)
            {
                // previous result has pos-1
                return results[index - 1].Position == pos - 1;
            }

            // At index 0 there is no predecessor, so the following entry must hold the next
            // position instead.
            return results.Length > 1 && results[index + 1].Position
                   == pos + 1; // next result has pos+1 of this position
        }

        private static int GetPreviousRank(UserSplitResultData result, UserSplitResultData[] results)
        {
            var index = Array.IndexOf(results, result);

            if (index > 0)
            {
                // previous result's pos
                return results[index - 1].Position;
            }

            return 0; // rank 0 was uninitialised
        }
        public class UserSplitResultDataTimeComparator : IComparer<UserSplitResultData> {
            public int Compare(UserSplitResultData x, UserSplitResultData y)
            {
                // Compares by Time only, so results with equal times compare as equal.
                return x.Time.CompareTo(y.Time);
            }
        }
        
    }
}
