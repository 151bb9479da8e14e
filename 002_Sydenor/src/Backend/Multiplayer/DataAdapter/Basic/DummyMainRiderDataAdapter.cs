/*
 * Serves as the main rider adapter where there is no local rider. Queries return null, false or
 * minimum values, updates are ignored and event subscriptions are dropped, so callers can use it
 * like a real adapter.
 */
using System;
using MPCommon.Messages;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Main rider adapter for clients that do not ride: nothing is sent and no main rider is set up.
    /// </summary>
    public class DummyMainRiderDataAdapter : IMainRiderDataAdapter
    {
        /// <summary>
        /// The empty accessors discard handlers, so MainRiderInit never fires.
        /// </summary>
        public event Action<IMultiplayerRider> MainRiderInit { add { } remove { } }

        public RiderRuntimeData GetMainRiderRuntimeData() => null;
        public RiderInfo GetMainRiderInfo() => null;
        public virtual string MainRiderFirebaseUid => null;
        /// <summary>
        /// Always false here, since MainRiderFirebaseUid is null unless a derived class overrides
        /// it.
        /// </summary>
        public bool IsMainRider(string firebaseUid) => MainRiderFirebaseUid != null && firebaseUid == MainRiderFirebaseUid;
        public void UpdateDistance(RiderRuntimeData data) { }
        public double? GetMainRiderDistance() => null;
        public bool IsFinishStatusConfirmed => false;
        public TimeSpan FinishPacketTimeStamp => TimeSpan.MinValue;
        public void SetLastSplitFinished(SplitResult splitResult) { }
        public bool IsInitsDone => false;
        public bool IsMainRiderBanned => false;
        public void UpdateBannedReason(MpBanReason riderBanReason) { }
        public void Dispose() { }
    }
}
