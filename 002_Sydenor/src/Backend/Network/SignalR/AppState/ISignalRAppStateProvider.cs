/*
 * Contract for the SignalR app state. It holds an IAppState and a device name, and takes training
 * session updates: countdown, start and end, state, phase, dialogs, summary, ride data, event
 * results, snapshots, virtual gear, kudos, pace partners and workout control mode. It exposes
 * events for app state changes, ride data changes and outgoing actions.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;
using Sydenor.Backend.Network.SignalR.AppState.Models.Dialog;
using Sydenor.Backend.Training;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public interface ISignalRAppStateProvider
    {
        event EventHandler<AppStateEventArgs> AppStateChanged;
        event EventHandler<RideDataEventArgs> RideDataChanged;
        event EventHandler<SendActionEventArgs> SendActionEvent;

        IAppState AppState { get; }
        string DeviceName { get; }
        void SetCountdown(float timeToStart);
        void EndTrainingSessionState();
        /// <summary>
        /// StartTrainingSessionState takes the prepare settings, while EndTrainingSessionState
        /// takes nothing.
        /// </summary>
        void StartTrainingSessionState(TrainingPrepareSettingsData trainingPrepareSettings);
        void SetTrainingSessionState(ITraining training);
        void SetTrainingSessionTrainingState(TrainingState state);
        void SetTrainingSessionDialog(AppTrainingSessionDialogType type, IDialogData data = null);
        /// <summary>
        /// T must implement IDialogData and have a public parameterless constructor, so an
        /// implementation can create a T with new() and pass it to updateFunc to fill; updateFunc
        /// defaults to null.
        /// </summary>
        void SetTrainingSessionDialog<T>(AppTrainingSessionDialogType type, Action<T> updateFunc = null) where T:IDialogData, new();
        /// <summary>
        /// type defaults to AppTrainingSessionDialogType.None, the first member, with value zero.
        /// </summary>
        void CloseTrainingSessionDialog(AppTrainingSessionDialogType type = AppTrainingSessionDialogType.None);
        void SetTrainingSessionPhase(AppTrainingSessionPhaseType phase);
        void SetTrainingSessionSummary(AppTrainingSessionSummaryData summaryData, Guid sessionId);
        /// <summary>
        /// Takes an action name and a callback that is given the AppTrainingSessionData.
        /// </summary>
        void ChangeTrainingSessionData(string actionName, Action<AppTrainingSessionData> dataUpdate);
        /// <summary>
        /// Two overloads: this one takes the whole training with optional sorted riders, the next
        /// one takes a main rider and a required sorted list.
        /// </summary>
        void UpdateTrainingRideData(ITraining training, IReadOnlyList<IRouteRider> sortedRiders = null);
        void UpdateTrainingRideData(IRouteRider mainRider, IReadOnlyList<IRouteRider> sortedRiders);
        void SetGuiState(bool guiVisible);
        /// <summary>
        /// SendActionType has FlashMessage as its only member, the same kind of message
        /// SendFlashMessage takes as plain text.
        /// </summary>
        void SendAction(SendActionType type, ISendActionData data);
        void SendFlashMessage(string message);
        void SetEventResult(List<UserSplitResultContractData> allResults, UserSplitResultContractData userResult);
        void SetCanTakeSnapshot(bool canTakeSnapshot);
        /// <summary>
        /// Takes the current and the maximum gear index; DisableVirtualGear is the counterpart and
        /// takes no arguments.
        /// </summary>
        void SetCurrentVirtualGear(int currentGearIndex, int maxGearIndex);
        void DisableVirtualGear();
        void SetAreKudosAllowed(bool areKudosAllowed);
        void SetCanSendKudos(bool canSendKudos);
        /// <summary>
        /// Takes only the selected names, while UpdateSnapshots takes the full list together with
        /// the selection.
        /// </summary>
        void UpdateSnapshotsSelection(IEnumerable<string> snapshots);
        void UpdateSnapshots(IEnumerable<string> snapshots, IEnumerable<string> selectedSnapshots);
        void SwitchWorkoutControlMode(ResistanceControlMode mode);
        void SetPacePartners(IList<PacePartnerRider> riders);
    }
}
