/*
 * State of the local main rider in multiplayer: runtime data, info and Firebase uid, distance
 * updates, finish and split confirmation, initialization and ban status. MainRiderInit hands out
 * the rider as IMultiplayerRider.
 */
using System;
using MPCommon.Messages;

namespace Sydenor.Backend.Multiplayer.DataAdapter
{
    public interface IMainRiderDataAdapter : IDataAdapter, IDisposable
    {
        event Action<IMultiplayerRider> MainRiderInit;

        RiderRuntimeData GetMainRiderRuntimeData();
        RiderInfo GetMainRiderInfo();
        string MainRiderFirebaseUid { get; }
        bool IsMainRider(string firebaseUid);
        void UpdateDistance(RiderRuntimeData data);
        /// <summary>
        /// Nullable result, so callers must handle the case where no distance is available.
        /// </summary>
        double? GetMainRiderDistance();
        bool IsFinishStatusConfirmed { get; }
        TimeSpan FinishPacketTimeStamp { get; }
        void SetLastSplitFinished(SplitResult splitResult);
        bool IsInitsDone { get; }
        bool IsMainRiderBanned { get; }
        void UpdateBannedReason(MpBanReason riderBanReason);
    }
}
