/*
 * Drives the split overlay from route progress. UpdateSplit refreshes the rows at most once a
 * second, or at once on a pass, choosing rows the race or time-trial way, and swaps the view's
 * panel between approaching and on-split. Passing a split schedules destruction of the whole view
 * after 15 seconds, and the hiding flag blocks every later update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultsViewController : ViewController
    {
        private const int HideSplitResultsInterval = 15; // seconds

        public UnitSystem UnitSystem { get; private set; }
        public UserSettingsDataLocal SettingsLocal { get; private set; }

        private SplitResultsView view;

        private bool hiding;
        private bool finishResultsUpdated;
        
        /// <summary>
        /// Stays 0 until the view's first Update sets ResultColumns, which leaves one row and makes
        /// UpdateResults skip.
        /// </summary>
        private int MaxResultsToDisplayCount 
        {
            get {
                if (view == null) return 0;
                return view.ResultColumns * SplitResultsView.ResultsPerColumn; 
            }
        }

        private TimeSpan resultsUpdateTimestamp;

        protected override void Awake()
        {
            base.Awake();

            UnitSystem = IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
            SettingsLocal = IoC.Get<IUserSettingsManager>().GetLocalSettings();

            // The view added this controller to its own GameObject in Awake, so GetComponent finds
            // it.
            view = GetComponent<SplitResultsView>();
        }

        public void UpdateSplit(RouteSplitData currentSplit, List<UserSplitResultData> results, IRouteRider rider, double splitTime, bool splitPassed, bool race)
        {
            if (hiding) return;

            // After a refresh made at the finish, finishResultsUpdated stays true and the rows
            // freeze.
            if ((Clock.SecondsSince(resultsUpdateTimestamp) > 1 || splitPassed) && !finishResultsUpdated)
            {
                UpdateResults(results, rider, splitTime, splitPassed, race);
                resultsUpdateTimestamp = Clock.Now;
                finishResultsUpdated = rider.IsAtFinish;
            }

            if (splitPassed)
            {
                var riderRank = SplitsHelper.GetSplitRank(splitTime, results, race);
                view.ShowOnSplitPanel(currentSplit.Name, rider.Username, riderRank, splitTime);

                HideAfter(HideSplitResultsInterval);
            }
            else if (!rider.IsAtFinish)
            {
                view.UpdateApproachingSplitPanel(currentSplit.Name, currentSplit.DistanceMeters, rider.RouteDistance);
            }
        }

        /// <summary>
        /// Try refreshing current split results.
        /// </summary>
        /// <param name="splitResults">Current split results.</param>
        /// <param name="rider">Route rider.</param>
        /// <param name="splitTime">If split passed, overwrite rider's time with this value.</param>
        /// <param name="splitPassed">If split passed, overwrite rider's time with <b>splitTime</b>.</param>
        private void UpdateResults(List<UserSplitResultData> splitResults, IRider rider, double splitTime, bool splitPassed, bool race)
        {
            var results = GetResultsToDisplay(splitResults, rider, splitTime, splitPassed, race, out var mainRiderIndex, out var leaderIndex);
            // With one row or none, the rows already shown are left unchanged.
            if (results == null || results.Count <= 1) return;

            // Clear previous results
            view.RemoveResults(view.DisplayedResults - results.Count);
            
            // Set new results
            for (int i = 0; i < results.Count; i++)
            {
                var isMainRider = (mainRiderIndex == i);
                var isLeader = (leaderIndex == i);

                // Colours cycle through RiderColors by row index; gaps are measured against the
                // leader row's time, or 0 when leaderIndex is -1.
                view.SetResultView(
                    index: i, 
                    results[i].Position, 
                    Colors.RiderColors[i%Colors.RiderColors.Length],
                    results[i].UserAvatarUrl, 
                    results[i].NameShort, 
                    results[i].Time.TotalSeconds, 
                    (leaderIndex != -1) ? results[leaderIndex].Time.TotalSeconds : 0, 
                    isMainRider, 
                    isLeader);
            }
        }

        private void HideAfter(float delay)
        {
            if (hiding) return;

            // Invoke runs Hide once after delay seconds; the flag makes later calls return early.
            Invoke(nameof(Hide), delay);
            hiding = true;
        }

        private void Hide()
        {
            // Destroys the view's GameObject, which also carries this controller.
            Destroy(view.gameObject);
        }

        private List<SplitResult> GetResultsToDisplay(
            List<UserSplitResultData> splitResults, 
            IRider rider, double splitTime, 
            bool splitPassed,
            bool race,
            out int mainRiderIndex,
            out int leaderIndex)
        {
            if (race)
                return GetRaceResultsToDisplay(splitResults, rider, splitTime, splitPassed, out mainRiderIndex, out leaderIndex);
            return GetTimeTrialResultsToDisplay(splitResults, rider, splitTime, splitPassed, out mainRiderIndex, out leaderIndex);
        }

        private List<SplitResult> GetTimeTrialResultsToDisplay(
            List<UserSplitResultData> splitResults, 
            IRider rider, double splitTime, 
            bool splitPassed,
            out int mainRiderIndex,
            out int leaderIndex)
        {
            // Works on a copy, so inserting the main rider leaves the caller's list untouched;
            // null becomes empty.
            var results = splitResults?.ToList() ?? new List<UserSplitResultData>();
            mainRiderIndex = SplitsHelper.InsertSplitResult(results, CreateMainRiderResult(rider, splitTime));
            // The first row is always the overall first entry; its Position is 1 unless the main
            // rider is that entry and has not passed, where 0 hides its rank.
            var resultsForDisplay = new List<SplitResult> { new(results[0]) { Position = mainRiderIndex != 0 || splitPassed ? 1 : 0 } };

            // Then rows run from the main rider onward up to the cap: main rider at 4 of 10 with
            // room for 6 shows entries 0, 4, 5, 6, 7 and 8.
            for (int i = Math.Max(mainRiderIndex, 1); i < results.Count && resultsForDisplay.Count < MaxResultsToDisplayCount; i++)
            {
                var r = new SplitResult(results[i]);
                if (i == mainRiderIndex)
                    r.Position = splitPassed ? SplitsHelper.GetSplitRank(r.Time.TotalSeconds, splitResults, onlineRace: false) : 0;
                else 
                    r.Position = splitPassed ? r.Position + 1 : r.Position;
                    
                resultsForDisplay.Add(r);
            }
            
            // In display rows the main rider is 0 or 1; the leader is row 0, or row 1 (or -1 when
            // alone) if the main rider holds row 0.
            mainRiderIndex = (mainRiderIndex == 0) ? 0 : 1;
            leaderIndex = (mainRiderIndex == 0) ?
                (resultsForDisplay.Count > 1) ? 1 : -1:
                0;
            
            return resultsForDisplay;
        }

        private List<SplitResult> GetRaceResultsToDisplay(
            List<UserSplitResultData> splitResults, 
            IRider rider, double splitTime, 
            bool splitPassed,
            out int mainRiderIndex,
            out int leaderIndex)
        {
            var results = splitResults?.ToList() ?? new List<UserSplitResultData>(); 
            // The rider may already be listed by uid; only when absent is a local entry inserted.
            mainRiderIndex = results.FindIndex(r => r.FirebaseUid == rider.FirebaseUid);
            if (mainRiderIndex == -1)
                mainRiderIndex = SplitsHelper.InsertSplitResult(results, CreateMainRiderResult(rider, splitTime));
            
            var resultsForDisplay = new List<SplitResult>{ new(results[0]) { Position = mainRiderIndex != 0 || splitPassed ? 1: 0 }};
            // Shows the first entry plus up to cap - 1 entries ending at the main rider: room for
            // 6 and main at 9 gives 0, 5, 6, 7, 8, 9, positions index + 1, the main rider 10 once
            // passed, else 0.
            for (int i = Math.Max(1, mainRiderIndex - (MaxResultsToDisplayCount - 2)); i <= mainRiderIndex; i++)
            {
                var r = new SplitResult(results[i]);
                r.Position = (i < mainRiderIndex | splitPassed) ? (i + 1) : (i == mainRiderIndex) ? 0 : i;
                resultsForDisplay.Add(r);
            }

            // The main rider is always the last row; if it is the first entry there is one row and
            // leaderIndex is -1.
            mainRiderIndex = resultsForDisplay.Count - 1;
            leaderIndex = (mainRiderIndex == 0) ?
                (resultsForDisplay.Count > 1) ? 1 : -1:
                0;
            
            return resultsForDisplay;
        }

        private static UserSplitResultData CreateMainRiderResult(IRider rider, double splitTime)
        {
            // Only uid and time (from seconds) are set here; the value returned by UpdateRiderInfo
            // with the rider is used.
            return new UserSplitResultData { FirebaseUid = rider.FirebaseUid, Time = TimeSpan.FromSeconds(splitTime) }.UpdateRiderInfo(rider);
        }
    }
}
