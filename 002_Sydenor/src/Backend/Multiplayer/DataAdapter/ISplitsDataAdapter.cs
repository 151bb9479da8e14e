/*
 * Split results for a multiplayer session: per-rider split updates, requests for split results,
 * the local result to send, and the main rider's own split. SplitDataChanged carries an int with a
 * list of user split results, and LastSplitFinished carries one SplitResult.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using MPCommon.Messages;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer.DataAdapter
{
    public interface ISplitsDataAdapter : IDataAdapter, IDisposable
    {
        event Action<int, List<UserSplitResultContractData>> SplitDataChanged;
        event Action<SplitResult> LastSplitFinished;

        void OnRiderAdded(int peerId, NetRider rider);
        void UpdateSplits(NetRider rider, int splitIndex, SplitResult splitResult);
        void FinishUpdateSplit(int splitIndex);
        /// <summary>
        /// Index types differ: requests and SetSplitResult use short, while UpdateSplits and
        /// FinishUpdateSplit take int. mainRiderDistance is double?, the same type
        /// IMainRiderDataAdapter.GetMainRiderDistance returns.
        /// </summary>
        void RequestSplitResults(short splitIndex, double? mainRiderDistance);
        short GetRequestSplitResults();
        void SetSplitResult(short index, int clientPeerId, TimeSpan time);
        LocalSplitResult GetSplitResultToSend();

        int SplitsCount { get; }
        void OnMainRiderInit(IMultiplayerRider mainRider);
        void UpdateMainRiderSplit(short msgIndex, SplitResult sr, RiderInfo mainRiderInfo);
    }
}
