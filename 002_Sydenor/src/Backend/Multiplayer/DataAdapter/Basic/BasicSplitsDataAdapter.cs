/*
 * Collects and ranks multiplayer split times for the route, keyed by split index and peer id, and
 * drives a throttled exchange of split requests and local results. Incoming results go through
 * `UpdateSplits` for each entry and then `FinishUpdateSplit` for the index, which orders riders by
 * time and raises `SplitDataChanged`. Results for peers with no rider yet are buffered and
 * replayed in `OnRiderAdded`. Split requests are queued by `RequestSplitResults` and taken with
 * `GetRequestSplitResults`, while local results are queued by `SetSplitResult` and taken with
 * `GetSplitResultToSend`. Both exchanges allow at most one item per two seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using MPCommon.Messages;
using NLog;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
     public class BasicSplitsDataAdapter: ISplitsDataAdapter
     {
          private static readonly ILogger Log = SydenorLogger.GetLogger();
          /// <summary>
          /// The window in meters before a split's distance within which the main rider may request
          /// that split's results.
          /// </summary>
          private const          int      SplitMinimalDistance = 600;

          /// <summary>
          /// Debug logging needs both the logger's debug level and the app config flag.
          /// </summary>
          private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugMpCommon;

          /// <summary>
          /// Split indexes waiting to be requested. `RequestSplitResults` skips any index that is
          /// already queued.
          /// </summary>
          private readonly Queue<short>                 splitResultRequests = new Queue<short>();
          private readonly Dictionary<int, Dictionary<int, UserSplitResultContractData>> splits;
          /// <summary>
          /// Buffer for split results of riders not added yet
          /// </summary>
          private readonly Dictionary<int, Dictionary<int, SplitResult>> nonRiderSplits;
          private readonly Queue<LocalSplitResult> splitResultsToSend = new Queue<LocalSplitResult>();
          /// <summary>
          /// Route splits, where the position in the array is the split index.
          /// </summary>
          private readonly RouteSplitData[]        splitsDefinition;
          
          /// <summary>
          /// `MinValue` means the first request and the first send are not throttled.
          /// </summary>
          private DateTime lastSplitRequestCheck = DateTime.MinValue;
          private DateTime lastSplitSend         = DateTime.MinValue;
          
          public event Action<int, List<UserSplitResultContractData>> SplitDataChanged;
          
          public event Action<SplitResult> LastSplitFinished;

          public BasicSplitsDataAdapter(RouteSplitData[] splitsDefinition)
          {
               this.splitsDefinition = splitsDefinition ?? Array.Empty<RouteSplitData>();
               // One inner dictionary is created for each split index, so `splits[index]` always
               // finds an entry once the index has passed the range checks.
               splits                = new Dictionary<int, Dictionary<int, UserSplitResultContractData>>(this.splitsDefinition.Length);
               nonRiderSplits = new Dictionary<int, Dictionary<int, SplitResult>>();
               for (int i = 0; i < this.splitsDefinition.Length; i++) {
                    splits.Add(i, new Dictionary<int, UserSplitResultContractData>());
               }

               Log.Info("Multiplayer split adapter init for {SplitsCount} splits", this.splitsDefinition.Length);
          }

          public void OnRiderAdded(int peerId, NetRider rider)
          {
               // Replays every buffered result for this peer now that its rider exists, then
               // re-ranks that split and raises an event for each one. The buffer is removed
               // afterwards so the results are not replayed again.
               if (nonRiderSplits.TryGetValue(peerId, out var notAddedSplits)) {
                    foreach (var split in notAddedSplits) {
                         UpdateSplits(rider, split.Key, split.Value);
                         FinishUpdateSplit(split.Key);
                    }
                    nonRiderSplits.Remove(peerId);
               }
          }

          public void UpdateSplits(NetRider          rider, int splitIndex, SplitResult splitResult)
          {
               if (splitIndex < 0 || splitIndex >= splitsDefinition.Length) {
                    Log.Warn("Split index is out of range: [Index: {SplitIndex}, SplitsCount: {SplitsCount}]", splitIndex, splitsDefinition.Length);
                    return;
               }
               // With no rider, the result is buffered by peer id and split index. A later result
               // for the same peer and index replaces the earlier one.
               if (rider == null) {
                    if (!nonRiderSplits.ContainsKey(splitResult.PeerId)) {
                         nonRiderSplits.Add(splitResult.PeerId, new Dictionary<int, SplitResult>());
                    }
                    nonRiderSplits[splitResult.PeerId][splitIndex] = splitResult;
                    return;
               }
               var splitData = new UserSplitResultContractData
               {
                     FirebaseUid      = rider.FirebaseUid
                     , Time             = TimeSpan.FromMilliseconds(splitResult.Time)
                     , TimeMilliseconds = splitResult.Time
                     
               }.UpdateRiderInfo(rider);
               splits[splitIndex][splitResult.PeerId] = splitData;
               
               // The range check leaves only the last split here, and that split's time becomes
               // the rider's finish time.
               if (splitIndex >= SplitsCount - 1) {
                    rider.UpdateWithFinishTime(splitResult);
               }
          }

          public void FinishUpdateSplit(int splitIndex)
          {
               if (splitIndex < 0 || splitIndex >= splitsDefinition.Length) {
                    Log.Warn("Split index is out of range: [Index: {SplitIndex}, SplitsCount: {SplitsCount}]", splitIndex, splitsDefinition.Length);
                    return;
               }
               int i = 1;
               // Positions start at 1 in order of ascending time. For example, times of 65 s, 62 s
               // and 70 s get positions 2, 1 and 3.
               var result = splits[splitIndex].Values.OrderBy(s => s.Time).ToList();
               foreach (var split in result) {
                    split.Position = i;
                    ++i;
               }

               OnSplitDataChanged(splitIndex, result);
          }

          public void RequestSplitResults(short splitIndex, double? mainRiderDistance)
          {
               if (splitIndex < 0 || splitIndex >= splitsDefinition.Length) {
                    Log.Warn("Split index is out of range: [Index: {SplitIndex}, SplitsCount: {SplitsCount}]", splitIndex, splitsDefinition.Length);
                    return;
               }

               // The timestamp moves only when an index is queued, so calls within two seconds of
               // a queued request are dropped rather than deferred.
               if (DateTime.UtcNow.Subtract(lastSplitRequestCheck).TotalSeconds < 2)
                    return;
               if (splitIndex < SplitsCount && !splitResultRequests.Contains(splitIndex)) {
                    var splitDef            = splitsDefinition[splitIndex];
                    // With no distance known, the request is always queued. Otherwise the rider
                    // must be in the range (D − 600, D]. For a split at 5000 m, a rider at 4500 m
                    // qualifies, while riders at 4300 m or 5001 m do not.
                    if (!mainRiderDistance.HasValue || (mainRiderDistance.Value <= splitDef.DistanceMeters && mainRiderDistance.Value > splitDef.DistanceMeters - SplitMinimalDistance)) {
                         splitResultRequests.Enqueue(splitIndex);
                         lastSplitRequestCheck = DateTime.UtcNow;
                    }
               }
          }

          public short GetRequestSplitResults()
          {
               // Returns -1 when nothing is waiting.
               if (splitResultRequests.TryDequeue(out var index)) {
                    return index;
               }

               return -1;
          }

          public void SetSplitResult(short index, int clientPeerId, TimeSpan time)
          {
               // Milliseconds are cast to `uint`, which drops the fraction, so 1234.9 ms becomes
               // 1234.
               var split = new LocalSplitResult { SplitIndex = index, Split = new SplitResult { PeerId = clientPeerId, Time = (uint)time.TotalMilliseconds } };
               // `LastSplitFinished` is raised right away for the final split, before the result
               // is queued and whatever the send throttle.
               if (index == SplitsCount - 1)
                    OnLastSplitFinished(split.Split);
               if (Debug)
                    Log.Debug("Set split result [Index: {Index}, PeerId: {PeerId}, Time: {Time}]", index, clientPeerId, time);
               splitResultsToSend.Enqueue(split);
          }

          public LocalSplitResult GetSplitResultToSend()
          {
               // Results stay queued until the two-second window has passed. The timestamp moves
               // only when a result is actually dequeued.
               if (DateTime.UtcNow.Subtract(lastSplitSend).TotalSeconds < 2)
                    return null;
               if (splitResultsToSend.TryDequeue(out var split))
               {
                    lastSplitSend = DateTime.UtcNow;
                    return split;
               }

               return null;
          }

          public void OnLastSplitFinished(SplitResult splitResult)
          {
               LastSplitFinished?.Invoke(splitResult);
          }

          public int SplitsCount => splitsDefinition.Length;
          
          #region Main Rider Data Updater
          
          public void OnMainRiderInit(IMultiplayerRider mainRider)
          {
               // Takes the first split in array order at or beyond the rider's distance.
               // `RequestSplitResults` still applies the 600 m window and the throttle, so a rider
               // starting further back gets no request here.
               var split = splitsDefinition.FirstOrDefault(s => s.DistanceMeters >= mainRider.RouteDistance);
               if (split != null) {
                    var splitIndex = (short)splitsDefinition.IndexOf(split);
                    RequestSplitResults(splitIndex, mainRider.RouteDistance);
                    Log.Info("Try request split witn index: {SplitIndex}", splitIndex);
               }
          }

          public void UpdateMainRiderSplit(short msgIndex, SplitResult sr, RiderInfo mainRiderInfo)
          {
               if (msgIndex < 0 || msgIndex >= splitsDefinition.Length) {
                    Log.Warn("Split index is out of range: [Index: {SplitIndex}, SplitsCount: {SplitsCount}]", msgIndex, splitsDefinition.Length);
                    return;
               }
               // Stores the main rider's own time without re-ranking or raising an event. The
               // entry takes a position at the next `FinishUpdateSplit` for that index.
               splits[msgIndex][sr.PeerId] = new UserSplitResultContractData
               {
                     FirebaseUid      = mainRiderInfo.FirebaseUid,
                     Time             = TimeSpan.FromMilliseconds(sr.Time),
                     TimeMilliseconds = sr.Time
               }.UpdateRiderInfo(mainRiderInfo);
          }

          #endregion
          
          protected void OnSplitDataChanged(int splitIndex, List<UserSplitResultContractData> data)
          {
               SplitDataChanged?.Invoke(splitIndex, data);
          }

          public void Dispose()
          {
               // Clearing `splits` also removes the inner dictionaries created for each split
               // index.
               splits.Clear();
               nonRiderSplits.Clear();
               splitResultRequests.Clear();
               splitResultsToSend.Clear();
          }
     }
}
