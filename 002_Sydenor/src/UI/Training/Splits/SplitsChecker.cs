/*
 * Tracks distance along a route against its sorted splits and raises SplitPassed when a split is
 * crossed. One result entry is kept per split by index, padding missing ones. Update must receive
 * every new distance, since a crossing only counts if the previous call had made that split
 * current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class SplitsChecker
    {
        public const int CurrentSplitThreshold = 500;

        /// <summary>
        /// SplitPassed(splitIndex)
        /// </summary>
        public Action<int> SplitPassed;

        public int FinishSplitIndex => splits.Count - 1;

        public int CurrentSplitIndex { get; private set; } = -1;

        private List<RouteSplitData> splits;
        private List<RouteSplitResultData> splitResults;
        private double distance;

        public SplitsChecker(List<RouteSplitData> sortedSplits, List<RouteSplitResultData> sortedSplitResults, double distance)
        {
            splits = sortedSplits.ToList();
            this.splitResults = new List<RouteSplitResultData>();
            if (sortedSplitResults != null)
                this.splitResults.AddRange(sortedSplitResults);

            // Pads with entries carrying only the split distance, keeping one entry per split
            // index.
            for (int i = this.splitResults.Count; i < sortedSplits.Count; i++)
            {
                var last = new RouteSplitResultData { Distance = sortedSplits[i].DistanceMeters };
                this.splitResults.Add(last);
            }

            this.distance = distance;
        }

        public Dictionary<RouteSplitData, RouteSplitResultData> GetAllSplitsResults()
        {
            var result = new Dictionary<RouteSplitData, RouteSplitResultData>();
            for (int i = 0; i < splits.Count; i++)
                result.Add(splits[i], splitResults[i]);
            return result;
        }

        /// <summary>
        /// With no splits, or no user results on the first split, this returns -1.
        /// </summary>
        public int GetLastPassedSplitIndex()
        {
            for (int i = 0; i < splits.Count; i++)
            {
                // Returns the split before the first one with no user results; if every split has
                // results it returns the last split index.
                if (splitResults == null || splitResults[i].UserResults == null || splitResults[i].UserResults.Count <= 0)
                    return i - 1;
            }

            return splits.Count - 1;
        }

        public RouteSplitData GetSplit(int index)
        {
            return splits[index];
        }

        public List<UserSplitResultData> GetSplitResults(int index)
        {
            return splitResults[index].UserResults;
        }

        public void SetSplitResults(int index, List<UserSplitResultData> splitResults)
        {
            this.splitResults[index].UserResults = splitResults;
        }

        public List<UserSplitResultData> FinishSplitResults => splitResults.LastOrDefault()?.UserResults;

        public void Update(double newDistance)
        {
            var oldDistance = distance;
            distance = newDistance;

            // The first split in list order with the old distance below it and the new one at or
            // past it counts as crossed.
            int passedSplitIndex = splits.FindIndex(s => oldDistance < s.DistanceMeters && newDistance >= s.DistanceMeters);
            // 1990 to 2010 past a split at 2000 fires, but a jump from 1000 to 2100 does not,
            // since nothing was current at 1000.
            if (passedSplitIndex != -1 && CurrentSplitIndex == passedSplitIndex)
                SplitPassed?.Invoke(passedSplitIndex);
            
            // Current means within 500 metres before the split, inclusive of it: at 1600 the split
            // at 2000 is current, at 2010 it is not.
            CurrentSplitIndex = splits.FindIndex(s => newDistance > s.DistanceMeters - CurrentSplitThreshold && newDistance <= s.DistanceMeters);
        }
    }
}
