/*
 * Adapts the main rider's training to the multiplayer layer in ride mode, giving runtime data and
 * rider info to send and tracking finish, split and ban state. `MinValue` stamps mean "not yet".
 * `GetMainRiderRuntimeData` stamps when a packet is built while the rider is at the finish. The
 * first `UpdateDistance` raises `MainRiderInit` once and notes when a Finished status first
 * arrives.
 */
using System;
using MPCommon.Messages;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
     public class RideMainRiderDataAdapter: IMainRiderDataAdapter
     {
          public event Action<IMultiplayerRider> MainRiderInit;

          private readonly IMultiplayerTraining<IMultiplayerRider> training;
          
          private DateTime finishConfirmTimeStamp;

          protected SplitResult  lastSplitResult;
          private   MpBanReason banReason;
          
          public RideMainRiderDataAdapter(IMultiplayerTraining<IMultiplayerRider> training)
          {
               this.training             = training;
               finishConfirmTimeStamp    = DateTime.MinValue;
               FinishPacketTimeStamp     = TimeSpan.MinValue;
               IsInitsDone               = false;
          }

          #region IMainRiderDataAdapter

          public virtual RiderRuntimeData GetMainRiderRuntimeData()
          {
               var runtimeData = training.CreateNormalRuntimeData();
               if (training.MainRider.IsAtFinish)
                    FinishPacketTimeStamp = Clock.Now;
               return runtimeData;
          }

          public RiderInfo GetMainRiderInfo()
          {
               return training.ToRiderInfo();
          }

          public string MainRiderFirebaseUid => training.MainRider.FirebaseUid;

          public bool IsMainRider(string firebaseUid)
          {
               return firebaseUid == MainRiderFirebaseUid;
          }

          public virtual void UpdateDistance(RiderRuntimeData data)
          {
               // Only the first Finished status sets the stamp. After that,
               // `IsFinishStatusConfirmed` is true and the stamp keeps its first value.
               if (!IsFinishStatusConfirmed && data.Status == RiderStatus.Finished)
                    finishConfirmTimeStamp = DateTime.UtcNow;

               // Raised on the first update whatever the status, and never again.
               if (!IsInitsDone) {
                    IsInitsDone = true;
                    MainRiderInit?.Invoke(training.MainRider);
               }
          }

          public double? GetMainRiderDistance()
          {
               return training?.MainRider?.RouteDistance;
          }

          public bool IsFinishStatusConfirmed => finishConfirmTimeStamp != DateTime.MinValue;
          
          public TimeSpan FinishPacketTimeStamp { get; protected set; }
          
          #endregion

          public void SetLastSplitFinished(SplitResult splitResult)
          {
               lastSplitResult = splitResult;
          }

          public bool IsInitsDone { get; private set; }

          /// <summary>
          /// Only `ErrorCorrection` counts as banned. Any other stored reason reads as not banned.
          /// </summary>
          public bool IsMainRiderBanned => banReason == MpBanReason.ErrorCorrection;

          public void UpdateBannedReason(MpBanReason riderBanReason)
          {
               banReason = riderBanReason;
          }

          public void Dispose()
          {
               // Only the stored split result is cleared. The finish stamps, the ban reason and
               // the init flag keep their values.
               lastSplitResult = null;
          }
     }
}
