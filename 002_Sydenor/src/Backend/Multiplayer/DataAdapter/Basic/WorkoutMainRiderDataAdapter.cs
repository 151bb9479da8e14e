/*
 * Adapts the main rider's training to the multiplayer layer in workout mode. It supplies the same
 * runtime data and rider info as ride mode but tracks no finish, split or ban state. The finish
 * and ban checks return false, the finish packet stamp keeps `TimeSpan.MinValue`, and the split,
 * ban and dispose calls do nothing. `UpdateDistance` only raises `MainRiderInit`, once, on its
 * first call.
 */
using System;
using MPCommon.Messages;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
     public class WorkoutMainRiderDataAdapter: IMainRiderDataAdapter
     {
          public event Action<IMultiplayerRider> MainRiderInit;

          private readonly IMultiplayerTraining<IMultiplayerRider> training;

          public WorkoutMainRiderDataAdapter(IMultiplayerTraining<IMultiplayerRider> training)
          {
               this.training             = training;
               // Get-only and set here, so this stays `MinValue` for the object's lifetime.
               FinishPacketTimeStamp     = TimeSpan.MinValue;
               IsInitsDone               = false;
          }

          #region IMainRiderDataAdapter
          
          public RiderRuntimeData GetMainRiderRuntimeData()
          {
               return training.CreateNormalRuntimeData();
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

          public void UpdateDistance(RiderRuntimeData data)
          {
               // The incoming data is not read. The first call only marks initialization done and
               // announces the main rider.
               if (!IsInitsDone) {
                    IsInitsDone = true;
                    MainRiderInit?.Invoke(training.MainRider);
               }
          }

          public double? GetMainRiderDistance()
          {
               return training?.MainRider?.RouteDistance;
          }

          public bool IsFinishStatusConfirmed => false;
          
          public TimeSpan FinishPacketTimeStamp { get; }
          
          #endregion

          public void SetLastSplitFinished(SplitResult splitResult)
          {

          }

          public bool IsInitsDone { get; private set; }

          public bool IsMainRiderBanned => false;

          public void UpdateBannedReason(MpBanReason riderBanReason)
          {
          }

          public void Dispose()
          {
          }
     }
}
