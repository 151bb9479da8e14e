/*
 * Tracks the main rider's approach to and crossing of route split points, keeps a list of timed
 * rider results for each split, and reports progress to UI callbacks and, in race rides, to the
 * multiplayer data manager. Initialize builds the split list and pads the results so index i of
 * splitResults matches splits[i]; SetMultiplayer then subscribes to server split updates and asks
 * for the finish results. Update runs on each UI tick and calls UpdateSplit, which compares the
 * previous and new distances to find a crossed split and the split now being approached. A
 * crossing ranks the rider locally with GetRelativePosition and sends the time to the server,
 * while UpdateSplitResultsFromMpServer merges server results and renumbers positions. Multi-lap
 * races also report each lap and keep the fastest complete lap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using NLog;
using NLog.Filters;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class SplitsController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Distance before a split within which that split counts as current, e.g. a split at 2000
        /// m is current for rider distances strictly between 1500 and 2000.
        /// </summary>
        public const int CurrentSplitThreshold = 500;
        
        private ISignalRAppStateProvider signalRAppStateProvider;
        private NetworkControllerWatch networkController;
        private RouteTraining training;
        private TrainingScreenSettings settings;
        private IUserSettingsManager userSettingsManager;
        /// <summary>
        /// Distance seen on the previous UpdateSplit call, used with the new one to detect a
        /// crossing; it starts at 0, so a split placed at 0 m can never be crossed.
        /// </summary>
        private double lastKnownDistance;
        /// <summary>
        /// -1 means no split is within CurrentSplitThreshold ahead of the rider.
        /// </summary>
        private int currentSplitIndex = -1;
        /// <summary>
        /// Fastest complete lap so far by MovingTime; stays null until a lap within 5 m of the
        /// route length is finished.
        /// </summary>
        private Lap multiLapBestLap;

        private List<RouteSplitData> splits;
        /// <summary>
        /// After Initialize this list has at least one entry per split, aligned by index with
        /// splits; the last entry holds the finish results.
        /// </summary>
        private List<RouteSplitResultContractData> splitResults;

        private bool Debug => AppConfig.DebugLog.DebugSplits && log.IsDebugEnabled;
        
        #region Actions

        public Action<RouteSplitData, List<UserSplitResultContractData>, double, string> OnSplitPassedAction { get; set; }

        public Action<RouteSplitData, double, double> OnSplitUpdateAction { get; set; }

        public Action<Lap, Lap, int, bool> OnLapFinishSplitPassedAction { get; set; }

        public Action<List<UserSplitResultContractData>, UserSplitResultContractData> OnFinishSplitUpdateAction { get; set; }

        #endregion

        /// <summary>
        /// Returns an empty list instead of null before Initialize has built the splits.
        /// </summary>
        public IReadOnlyList<RouteSplitData> Splits => splits ?? new List<RouteSplitData>();

        /// <summary>
        /// Finish results are taken from the last results entry, which lines up with the last
        /// split.
        /// </summary>
        public List<UserSplitResultContractData> FinishSplitResults => splitResults?.LastOrDefault()?.UserResults;

        public UserSplitResultContractData CurrentUserFinishSplitResult =>
            FinishSplitResults?.FirstOrDefault(r => r.FirebaseUid == training.MainRider.FirebaseUid);

        /// <summary>
        /// Split info is shown when no settings manager or local settings exist.
        /// </summary>
        public bool AreSplitsEnabled => userSettingsManager?.GetLocalSettings()?.ShowSplitInfo ?? true;

        public bool IsRace => settings.IsRace();

        public void Initialize(RouteDetail route, TrainingScreenSettings settingsToSet, RouteTraining trainingToSet, IUserSettingsManager settingsManager, ISignalRAppStateProvider signalRStateProvider)
        {
            // Returns without setting anything when route or training is missing, so Update and
            // the handlers keep returning early.
            if (route == null || trainingToSet == null)
                return;

            settings = settingsToSet;
            signalRAppStateProvider = signalRStateProvider;
            
            // Only route and race trainings use splits; other types return after settings and the
            // provider are stored but before training is set.
            switch (settings.ActivityTrainingType)
            {
                case ActivityTrainingType.Route:
                case ActivityTrainingType.Race:
                    break;
                default:
                    if (Debug)
                        log.Info("Splits - Try to initialize splits controller for unsupported training type {Type}",
                            settings.ActivityTrainingType);
                    return;
            }

            if (settingsManager == null)
                log.Error("Splits - Error during initialization - user settings manager not instantiated!");
     
            training = trainingToSet;
            userSettingsManager = settingsManager;
            splits = RouteUtils.InitSplitsFromRoute(route, IsRace);

            if (Debug)
                log.Info("Splits - Initialize splits for route {RouteId}: [{Splits}]", route.Id,
                    String.Join(", ", splits?.Select(s => (s.Name, s.DistanceMeters)) ?? new List<(string, double)>()));

            // Route results start empty and race results start null; both end up padded with one
            // entry per split below.
            splitResults = (settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => Array.Empty<RouteSplitResultContractData>(), // recorded at the end of the route
                ActivityTrainingType.Race => null, // receive results from network
                _ => throw new ArgumentOutOfRangeException()
            })?.OrderBy(r => r.Distance).ToList();

            if (splitResults != null)
            {
                foreach (var splitResult in splitResults)
                {
                    // Each split's rider results are kept sorted by time, fastest first.
                    splitResult.UserResults = splitResult.UserResults?.OrderBy(r => r.TimeMilliseconds).ToList();
                }
            }

            if (Debug)
                log.Info("Splits - Initialize splits results - [{Results}]",
                    String.Join(" | ", splitResults?.Select(r => $"{r.Name} ({r.Distance}m): [{String.Join(";", r.UserResults?.Select(u => $"{u.Position}. --- [{u.TimeMilliseconds / 1000}s] - {u.UserName}") ?? new List<string>())}]") ?? new List<string>()));

            // init split result lists
            if (splits == null)
                return;
            
            // Race results are null at this point and become an empty list before padding.
            splitResults ??= new();
            
            // Pads from the current count, e.g. 3 splits and 0 results add three entries that
            // carry only the split distance.
            for (int i = splitResults.Count; i < splits.Count; i++)
            {
                var result = new RouteSplitResultContractData()
                {
                    Distance = splits[i].DistanceMeters,
                };
                
                splitResults.Add(result);
            }
        }

        public void SetMultiplayer(NetworkControllerWatch networkControllerToSet)
        {
            networkController = networkControllerToSet;
            
            // Only race-ride controllers exchange split results with the server.
            if (networkController is NetworkControllerRaceRide)
            {
                networkController.MultiplayerClientDataManager.SplitDataChanged += UpdateSplitResultsFromMpServer;
                // Asks for the last split's results at once, so finish standings can arrive before
                // the rider gets there.
                RequestFinishSplitResults();
            }
        }

        public void UnsetMultiplayer()
        {
            // Uses the stored controller, so this removes the handler that SetMultiplayer added to
            // that same controller.
            if (networkController is NetworkControllerRaceRide)
            {
                networkController.MultiplayerClientDataManager.SplitDataChanged -= UpdateSplitResultsFromMpServer;
            }
        }

        // UI render update: every frame in normal ride, on each update in race ride
        public void Update()
        {
            if (splitResults == null || splits == null)
                return;
            
            // Nothing updates without a network controller whose main rider is initialized.
            if (!(networkController?.MultiplayerClientDataManager.IsMainRiderInit ?? false))
                return;
            
            //don't update while the own rider is possibly beaming back
            if (settings.EventData == null && training.MainRider.RouteDistanceModified)
            {
                // Passing a null split clears the split display.
                OnSplitUpdateAction?.Invoke(null, 0, 0);
                return;
            }
          
            // Kept so a change of the approached split can be detected after UpdateSplit.
            var oldSplitIndex = currentSplitIndex;

            UpdateSplit(training.MainRider.RouteDistance);

            if (currentSplitIndex != -1)
            {
                // The last split is the finish and is shown even when split info is turned off.
                if (AreSplitsEnabled || currentSplitIndex == splits.Count - 1)
                {
                    var currentSplit = splits[currentSplitIndex];

                    if (currentSplitIndex != oldSplitIndex)
                    {
                        // Server results are requested once, when the rider first comes within
                        // range of a new split.
                        TryRequestRaceSplitResult(currentSplitIndex);

                        if (Debug)
                            log.Info("Splits - Next split progress start [Index: {SplitIndex}, Name: {SplitName}, Distance: {RiderDistance}]", currentSplitIndex,
                                currentSplit?.Name, currentSplit?.DistanceMeters);
                    }

                    // Live split progress is shown only outside races; in races the display is
                    // cleared on each tick.
                    if (!IsRace)
                        OnSplitUpdateAction?.Invoke(currentSplit, training.GetTrainingElapsedTime(), training.MainRider.RouteDistance);
                    else
                        OnSplitUpdateAction?.Invoke(null, 0, 0);
                    
                    return;
                }
            }

            // Reached when no split is being approached or the approached split is hidden, and
            // clears the display only when splits are off.
            if (!AreSplitsEnabled)
                OnSplitUpdateAction?.Invoke(null, 0, 0);
        }

        /// <summary>
        /// Handles server split results for one split index, which is used directly to index
        /// splitResults.
        /// </summary>
        private void UpdateSplitResultsFromMpServer(int index, List<UserSplitResultContractData> newResults)
        {
            if (splitResults == null)
                return;
            
            //don't update while the own rider is possibly beaming back
            if (settings.EventData == null && training.MainRider.RouteDistanceModified)
            {
                return;
            }
            
            
            if (Debug)
                log.Info("Splits - acquired updated split results from MP - [SplitIndex: {Split}, Results: {Results}]",
                    index,
                    String.Join(", ", newResults?.Select(u => $"{u.UserName}: {u.TimeMilliseconds / 1000}s") ?? new List<string>()));
            
            // True only when the incoming batch contains the main rider's result.
            var latestOwnResult = newResults?.Any(r => r.FirebaseUid == training.MainRider.FirebaseUid) == true;
            
            // remove own result (to readd at the right position)
            if (latestOwnResult)
            {
                // The stale local entry is dropped so the server's time for this rider replaces
                // it.
                splitResults[index]?.UserResults?.RemoveAll(r => r.FirebaseUid == training.MainRider.FirebaseUid);
            }

            // combine results, sort by time, filter out duplicates and update positions
            List<UserSplitResultContractData> mergedResults =
                newResults?.Concat(splitResults[index]?.UserResults ?? new List<UserSplitResultContractData>())
                    .OrderBy(r => r.TimeMilliseconds).GroupBy(r => r.FirebaseUid).Select(g => g.First()).Select((r, idx) =>
                    {
                        r.Position = idx + 1;
                        return r;
                    }).ToList();

            splitResults[index].UserResults = mergedResults;
            
            if (Debug)
                log.Info("Splits - updated splits results list - [SplitIndex: {Split}, Results: {Results}]",
                    index,
                    String.Join(" | ", splitResults?.Select(r => $"{r.Name} ({r.Distance}m): [{String.Join(", ", r.UserResults?.Select(u => $"{u.UserName}: {u.TimeMilliseconds / 1000}s") ?? new List<string>())}]") ?? new List<string>()));

            // Standings are pushed to the UI and app state only for the final split once the rider
            // is at the finish, with the top five sent to app state.
            var isLast = index == splits.Count - 1;
            
            if (training?.MainRider.IsAtFinish == true && isLast)
            {
                var ownRiderResult = mergedResults?.FirstOrDefault(r => r.FirebaseUid == training.MainRider.FirebaseUid);
                
                OnFinishSplitUpdateAction?.Invoke(mergedResults, ownRiderResult);
                
                signalRAppStateProvider?.SetEventResult(mergedResults?.Take(5)
                    .ToList(), ownRiderResult);
            }
        }
        
        private void UpdateSplit(double newDistance)
        {
            var oldDistance = lastKnownDistance;
            lastKnownDistance = newDistance;

            // First split whose distance lies in (old, new], e.g. old 1990, new 2005 crosses a
            // split at 2000.
            var passedSplitIndex = splits.FindIndex(s => oldDistance < s.DistanceMeters && newDistance >= s.DistanceMeters);
            
            // A crossing is recorded only if that split was current on the previous tick, so a
            // jump from more than 500 m before it records nothing.
            if (passedSplitIndex != -1 && currentSplitIndex == passedSplitIndex)
            {
                OnRiderPassSplit(passedSplitIndex);
            }

            // Computed from the new distance; at exactly the split distance no split is current.
            currentSplitIndex = splits.FindIndex(s => newDistance > s.DistanceMeters - CurrentSplitThreshold && newDistance < s.DistanceMeters);
        }

        private void OnRiderPassSplit(int splitIndex)
        {
            // Guards against a -1 index before it is used for splits and splitResults.
            if (splitIndex == -1)
            {
                log.Error("Splits - Invalid split index -1");
                return;
            }

            // should be exec once per rider
            var riderFirebaseUid = training.MainRider.FirebaseUid;
            var split = splits[splitIndex];
            // The split time is the elapsed training time, converted below to whole milliseconds
            // by truncation.
            var trainingTime = training.GetTrainingElapsedTime();
            
            if (Debug)
                log.Info("Splits - Finished split [Index: {SplitIndex}, Name: {SplitName}, Distance: {SplitDistance}, Time: {SplitTime}", splitIndex, split.Name, split.DistanceMeters, trainingTime);

            // Ranks against the results known before this crossing, or an empty list that yields
            // position 1.
            var splitResultsForPassedSplit = splitResults[splitIndex]?.UserResults ?? new List<UserSplitResultContractData>();
            
            // E.g. existing [A pos 1 at 50s, B pos 2 at 70s] and 60s give position 2, since B's
            // positions are continuous.
            var localResult = new UserSplitResultContractData
            {
                FirebaseUid = riderFirebaseUid,
                TimeMilliseconds = (int)(trainingTime * 1000),
                Time = TimeSpan.FromSeconds(trainingTime),
                Position = GetRelativePosition(trainingTime, splitResultsForPassedSplit)
            }.UpdateRiderInfo(training.MainRider);

            // remove rider's own entry and add the new value
            var splitResultsForSplitWithLocalResult = splitResultsForPassedSplit.Where(r => r.FirebaseUid != riderFirebaseUid).Append(localResult).OrderBy(r => r.TimeMilliseconds).GroupBy(r => r.FirebaseUid)
                .Select(g => g.First()).ToList();
            
            // update relative positions
            for (int i = splitResultsForSplitWithLocalResult.IndexOf(localResult) + 1; i < splitResultsForSplitWithLocalResult.Count; i++)
            {
                // Everyone after the new entry moves back one place, so in the example B becomes
                // position 3.
                splitResultsForSplitWithLocalResult[i].Position++;
            }

            if (splitResults[splitIndex] != null)
            {
                splitResults[splitIndex].UserResults = splitResultsForSplitWithLocalResult;
            }

            // The split UI is notified only outside races, and for the finish even when split info
            // is off.
            if (!IsRace)
            {
                if (AreSplitsEnabled || splitIndex == splits.Count - 1)
                {
                    OnSplitPassedAction?.Invoke(split, splitResultsForSplitWithLocalResult, trainingTime, riderFirebaseUid);
                }
            }

            // send to network
            if (networkController is NetworkControllerRaceRide raceRideController)
            {
                // Race rides report the crossing to the server with the index narrowed to short.
                raceRideController.MultiplayerClientDataManager.SetSplitResult((short)splitIndex, TimeSpan.FromSeconds(trainingTime));
            }

            TryUpdateMultiLapRaceSplits(split);
        }

        private void TryUpdateMultiLapRaceSplits(RouteSplitData split)
        {
            // Lap reporting applies only to multi-lap race events and only at splits marked as lap
            // finishes.
            if (settings.EventData is not EventRaceDetail eventDetail)
                return;
            
            if (!settings.IsMultiLap())
                return;

            if (!split.IsLapFinish)
                return;
            
            var currentLap = training.Lap();
            if (currentLap == null)
                return;

            if (Debug)
                log.Info(
                    "Splits - Lap split [FinishedLap: {Lap}., LapTime: {LapTime}, BestLapTime: {BestLapTime}, LapsCount: {LapsCount}]",
                    split.LapFinishIndex + 1, currentLap.MovingTime,
                    multiLapBestLap?.MovingTime,
                    eventDetail.Laps);

            // A lap counts as complete when its distance is within 5 m of the route length;
            // shorter laps are still reported but can't become the best.
            var completeLap = Math.Abs(currentLap.Distance - eventDetail.Route.DistanceMeters) < 5;
            
            // The best lap passed here is the one before this lap, so receivers can compare
            // against it; the lap number is 1-based.
            OnLapFinishSplitPassedAction?.Invoke(currentLap, multiLapBestLap, split.LapFinishIndex + 1 , completeLap);
            
            // is bestChanged
            if (completeLap)
            {
                if (multiLapBestLap == null || multiLapBestLap.MovingTime > currentLap.MovingTime)
                    multiLapBestLap = currentLap;
            }
        }
        
        private void TryRequestRaceSplitResult(int index)
        {
            // Requests are made only for event trainings in race mode.
            if (training is not EventTraining eventTraining)
                return;
            if (!networkController.IsRace)
                return;
            // No request is sent until EventTime reaches 60.
            if (eventTraining.EventTime < 60)
                return;
            
            if (Debug)
                log.Info("Splits - Request MP split results [splitIndex: {SplitIndex}]", index);
            
            networkController.MultiplayerClientDataManager.RequestSplitResults((short)index);
        }

        private void RequestFinishSplitResults()
        {
            if (splits == null || splits.Count == 0)
                return;
            
            if (Debug)
                log.Info("Splits - Request MP split results [splitIndex: {SplitIndex}]", splits.Count - 1);
            
            // The last index is the finish split.
            networkController.MultiplayerClientDataManager.RequestSplitResults((short)(splits.Count - 1));
        }

        /// <summary>
        /// Define the position the current rider would get in the split results, for the provided list of results.
        /// </summary>
        /// <param name="timeInSeconds">Time of the rider</param>
        /// <param name="results">The existing results to compare the rider with, can't be null.</param>
        /// <returns>
        /// - <=-1: the user will get the specified position, the next results don't exist yet and will be filled
        /// with missing numbers at the time of sending it.
        /// - >=1: the rider is in the middle of the provided results and pushes the following back by one position.
        /// </returns>
        public static int GetRelativePosition(double timeInSeconds, List<UserSplitResultContractData> results)
        {
            // An empty list puts the rider first.
            if (results.IsNullOrEmpty()) // first rider => always first in split
                return 1;

            // Last result with a time earlier than the rider's, whose position the rider would
            // follow.
            UserSplitResultContractData previousControl = null;
            foreach (UserSplitResultContractData result in results) // for finish (Position == 0) we compare with the finish where each rider has Time = 0
            {
                // Strictly greater, so a rider with a time equal to an existing result is placed
                // ahead of it.
                if (timeInSeconds > result.Time.TotalSeconds) // rider riding after a control we check if the next control is there and if its position follows the previous one 
                {
                    previousControl = result;
                    continue;
                }

                // E.g. positions 1,2,3 at 10s,20s,30s and a rider at 25s reach the 30s result,
                // which follows position 2, so 3 is returned.
                if (IsInContinuousPositions(result, results)) // rider passed a control in the middle of the control list, we'll push the whole control results by 1
                    return result.Position > 0 ? result.Position : 1; // at finish (position == 0) we need to set a valid position, so we set the first one

                // E.g. positions 1,2,5 at 10s,20s,30s and 25s: position 5 has no neighbour one
                // apart, so -2 is returned from the 20s result.
                return previousControl != null ? -previousControl.Position : -1; // position isn't continuous, the position have not yet arrived
            }

            // The rider is slower than every listed result.
            var lastResult = results.Last();
            // A last position of 100 always gives -100.
            if (lastResult.Position == 100) // we have 100 riders
                return -100;

            // A gap before the last result gives its negated position.
            if (!IsInContinuousPositions(lastResult, results)) // not a continuous new position => the position will arrive later
                return -lastResult.Position;
            
            // Otherwise the rider simply follows the last result.
            return lastResult.Position + 1;
        }
        
        private static bool IsInContinuousPositions(UserSplitResultContractData result, List<UserSplitResultContractData> results)
        {
            // A single result always counts as continuous.
            if (results.Count == 1)
                return true;

            // Looked up by IndexOf, so a result not in the list counts as not continuous.
            var index = results.IndexOf(result);
            var pos = result.Position;
            if (index == -1)
                return false;

            // Continuous when either neighbour's position is exactly one away, e.g. 2 between 1
            // and 5 qualifies through 1.
            var previous = index > 0 && results[index - 1].Position == pos - 1;
            var next = index < results.Count - 1 && results[index + 1].Position == pos + 1;

            return previous || next;
        }
    }
}
