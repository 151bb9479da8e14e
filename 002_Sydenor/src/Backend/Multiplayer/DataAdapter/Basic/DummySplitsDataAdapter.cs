/*
 * Meets the splits adapter contract for sessions without splits. Every method does nothing, counts
 * are zero, nothing is ever returned to send, and the events accept no handlers.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using MPCommon.Messages;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Splits adapter for sessions without splits: nothing is recorded, requested or sent.
    /// </summary>
    public class DummySplitsDataAdapter : ISplitsDataAdapter
    {
        /// <summary>
        /// The empty add and remove bodies silently discard subscribers, so neither event is ever
        /// raised.
        /// </summary>
        public event Action<int, List<UserSplitResultContractData>> SplitDataChanged { add { } remove { } }
        public event Action<SplitResult> LastSplitFinished { add { } remove { } }

        public void OnRiderAdded(int peerId, NetRider rider) { }
        public void UpdateSplits(NetRider rider, int splitIndex, SplitResult splitResult) { }
        public void FinishUpdateSplit(int splitIndex) { }
        public void RequestSplitResults(short splitIndex, double? mainRiderDistance) { }
        // -1 means no request is pending, as in BasicSplitsDataAdapter.
        public short GetRequestSplitResults() => -1;
        public void SetSplitResult(short index, int clientPeerId, TimeSpan time) { }
        /// <summary>
        /// Always null, so callers never find a split result to send.
        /// </summary>
        public LocalSplitResult GetSplitResultToSend() => null;
        /// <summary>
        /// Zero, in line with the recording methods above that store nothing.
        /// </summary>
        public int SplitsCount => 0;
        public void OnMainRiderInit(IMultiplayerRider mainRider) { }
        public void UpdateMainRiderSplit(short msgIndex, SplitResult sr, RiderInfo mainRiderInfo) { }
        public void Dispose() { }
    }
}
