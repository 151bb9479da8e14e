/*
 * Keeps the one current app state that is published to a client over SignalR and raises events
 * when it changes. EndTrainingSessionState and StartTrainingSessionState replace the whole state.
 * The other setters go through ChangeTrainingSessionData, which clones the current training
 * session, applies one edit and passes the result to SetAppStateData; that method stores it and
 * raises AppStateChanged only when it differs from the previous state or a send is forced. Those
 * setters do nothing until a session has been started. Ride data goes out separately through
 * RideDataChanged, at most once per 500 ms, and actions through SendActionEvent.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;
using Sydenor.Backend.Network.SignalR.AppState.Models.Dialog;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Training;
using Sydenor.Backend.Workout.ControlWorkout;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.FreeRide;
using ArApp.Bff.Model.Response;
using UnityEngine;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    /// <summary>
    /// Class that provides functionalities for updating and sending RR App State to the Client via SignalR. 
    /// </summary>
    [UsedImplicitly]
    public class SignalRAppStateProvider : ISignalRAppStateProvider
    {

        private static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();

        /// <summary>
        /// Built in the constructor from sensorDataMapper and used by both UpdateTrainingRideData
        /// overloads to build the ride payload.
        /// </summary>
        private readonly AppTrainingDataFactory trainingDataFactory;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        /// <summary>
        /// Time of the last ride data message, shared by both UpdateTrainingRideData overloads so
        /// they throttle together; it starts at DateTime.MinValue, so the first call is never held
        /// back.
        /// </summary>
        private DateTime lastSendState;

        // We need to store former app state to send it to Client during prepare training
        public IAppState AppState { get; private set; }

        /// <summary>
        /// Read once from UnityEngine's SystemInfo.deviceName when the provider is created.
        /// </summary>
        public string DeviceName { get; }

        /// <summary>
        /// Takes the time to start in seconds; the value is only turned into a countdown phase when
        /// a training session state is current, since SetTrainingSessionPhase does nothing
        /// otherwise.
        /// </summary>
        public void SetCountdown(float timeToStart)
        {
            countdownTimeToStart = timeToStart;
            // Zero or negative values only store the number, so a later SetDataForPhase writes a
            // Countdown of -1.
            if (countdownTimeToStart > 0)
            {
                SetTrainingSessionPhase(AppTrainingSessionPhaseType.Countdown);
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this map is filled when it is
        /// handed to AppTrainingDataFactory.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, string> sensorDataMapper = new Dictionary<SydenorAttribute, string>
        {
            {SydenorAttribute.Speed, "speed"},
            {SydenorAttribute.Power, "power"},
            {SydenorAttribute.HeartRate, "heartRate"},
            {SydenorAttribute.Cadence, "cadence"}
        };

        // Limit max number of sent Ride Data per second to avoid overloading Client with messages
        private readonly TimeSpan delay = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// -1 marks "no countdown"; SetDataForPhase only uses the value while it is above zero.
        /// </summary>
        private float countdownTimeToStart = -1;

        public SignalRAppStateProvider(ICurrentDateTimeProvider currentDateTimeProvider)
        {
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));

            // Starts as NoRide, so session edits are ignored until StartTrainingSessionState
            // installs an AppTrainingSessionData.
            AppState = new AppStateData{State = AppStateType.NoRide};
            trainingDataFactory = new AppTrainingDataFactory(sensorDataMapper);

            DeviceName = SystemInfo.deviceName;
        }

        /// <summary>
        /// Drops any pending countdown and goes back to NoRide.
        /// </summary>
        public void EndTrainingSessionState()
        {
            countdownTimeToStart = -1;
            // Forced so AppStateChanged fires even when the state was already NoRide and Equals
            // would report no change.
            SetAppStateData(new AppStateData{State = AppStateType.NoRide}, true);
        }

        /// <summary>
        /// Picks the session type and item id from the prepare settings, then installs a fresh
        /// session in the Loading phase; errors are logged and the state is left unchanged.
        /// </summary>
        public void StartTrainingSessionState(TrainingPrepareSettingsData trainingPrepareSettings)
        {
            try
            {
                var routeId = trainingPrepareSettings.RouteId;
                // Arms are tried top to bottom and the first match wins: with WorkoutId 12 and
                // EventSessionId "abc" the result is (Workout, "12"); a null or empty
                // EventSessionId falls through to the control workout, watch mode and plain route
                // checks.
                var (type, itemId) = trainingPrepareSettings switch
                {
                    // If WorkoutId is provided, we need to set its value as Item Id. We need to send type 'Workout', not 'Training' in such case
                    {WorkoutId: > 0} => (AppTrainingSessionType.Workout, trainingPrepareSettings.WorkoutId.ToString()),

                    // If EventId is provided, we need to set its value as Item Id. We need to send type 'Event' in such case
                    {EventSessionId: {} eventSessionId and not ""} => (AppTrainingSessionType.Event, eventSessionId),

                    // If control workout data is provided, we need to set its mode as a type
                    {ControlWorkoutType: ControlWorkoutType.Power} => (AppTrainingSessionType.PowerControlWorkout, routeId.ToString()),
                    {ControlWorkoutType: ControlWorkoutType.Slope} => (AppTrainingSessionType.SlopeControlWorkout, routeId.ToString()),

                    // If WatchMode is used, we need to send it explicitly as type
                    {WatchMode: true} => (AppTrainingSessionType.WatchMode, routeId.ToString()),

                    // Otherwise we send a normal route as a training - in such case Item Id should be a RouteId too
                    _ => (AppTrainingSessionType.Training, routeId.ToString())
                };
                StartTrainingSessionState(type, itemId, routeId, trainingPrepareSettings.SessionId);
            }
            catch (Exception e)
            {
                Log.Error(e, "SignalR app state provider that starts training session state throws an exception: {Message}", e.Message);
            }
        }

        /// <summary>
        /// The training's class decides the phase: warmup and cooldown trainings map to their own
        /// phases, every other training to Active.
        /// </summary>
        public void SetTrainingSessionState(ITraining training)
        {
            const string actionName = nameof(SetTrainingSessionState);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.TrainingState = training.State.ToAppTrainingState();

                var phase = training switch
                {
                    WarmupTraining => AppTrainingSessionPhaseType.Warmup,
                    CooldownTraining => AppTrainingSessionPhaseType.Cooldown,
                    _ => AppTrainingSessionPhaseType.Active
                };
                
                // For Active, Warmup and Cooldown the TrainingState set just above is kept, while
                // Countdown becomes -1 and any Summary is cleared.
                SetDataForPhase(sessionData, phase);
            });
        }

        /// <summary>
        /// Summary and SessionId are written before SetDataForPhase, which keeps the summary only
        /// because the phase is Summary; that phase also resets TrainingState to None.
        /// </summary>
        public void SetTrainingSessionSummary(AppTrainingSessionSummaryData summaryData, Guid sessionId)
        {
            const string actionName = nameof(SetTrainingSessionSummary);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.Summary = summaryData;
                sessionData.SessionId = sessionId;
                SetDataForPhase(sessionData, AppTrainingSessionPhaseType.Summary);
            });
        }

        /// <summary>
        /// Common path for every session edit: the edit runs on the clone rather than on AppState
        /// itself, and SetAppStateData then compares the edited clone with the current state to
        /// decide whether to publish.
        /// </summary>
        public void ChangeTrainingSessionData(string actionName, Action<AppTrainingSessionData> dataUpdate)
        {
            try
            {
                var sessionData = CloneAppTrainingSessionData();
                // No training session is current, for example before StartTrainingSessionState or
                // after EndTrainingSessionState, so the edit is dropped silently.
                if (sessionData == null)
                    return;

                dataUpdate(sessionData);
                SetAppStateData(sessionData);
            }
            catch (Exception e)
            {
                Log.Error(e, "SignalR app state provider training data session action '{ActionName}' throws an exception: {Message}", actionName, e.Message);
            }
        }

        public void SetTrainingSessionTrainingState(TrainingState state)
        {
            const string actionName = nameof(SetTrainingSessionTrainingState);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.TrainingState = state.ToAppTrainingState();
            });
        }

        public void SetTrainingSessionPhase(AppTrainingSessionPhaseType phase)
        {
            const string actionName = nameof(SetTrainingSessionPhase);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                SetDataForPhase(sessionData, phase);
            });
        }

        /// <summary>
        /// Sends ride data for a running training, built according to its concrete type; other
        /// training types produce no message.
        /// </summary>
        public void UpdateTrainingRideData(ITraining training, IReadOnlyList<IRouteRider> sortedRiders)
        {
            if (training == null)
                return;

            // With a 500 ms delay and the last send at 10:00:00.000, a call at 10:00:00.400
            // returns early and one at 10:00:00.500 goes through; nothing is sent unless
            // AppState.State is Ride and the training is running.
            var now = currentDateTimeProvider.GetNow();

            // Send State is limited by 'delay' value to avoid constantly changing overload
            // Also Ride Data updated only for games with at least one running ride
            if (lastSendState + delay > now || AppState.State != AppStateType.Ride || !training.IsRunning )
                return;

            // Training may take it's state values from different types of training
            AppTrainingData data = training switch
            {
                RouteTraining routeTraining => trainingDataFactory.CreateRideData(routeTraining, sortedRiders),
                WorkoutTraining workoutTraining => trainingDataFactory.CreateRideData(workoutTraining),
                FreeRideTraining freeRideTraining => trainingDataFactory.CreateRideData(freeRideTraining),
                _ => null
            };

            if (data == null)
                return;

            RideDataChanged?.Invoke(this, new RideDataEventArgs(data));
            // The time is only recorded when a message was actually raised, so a null payload does
            // not start a new 500 ms wait.
            lastSendState = now;
        }

        /// <summary>
        /// Variant that builds the data from a main rider and all riders; it applies the same
        /// throttle and Ride check but has no training to test for running.
        /// </summary>
        public void UpdateTrainingRideData(IRouteRider main, IReadOnlyList<IRouteRider> all)
        {
            // Send State is limited by 'delay' value to avoid constantly changing overload
            // Also Ride Data updated only for games with at least one running ride
            var now = currentDateTimeProvider.GetNow();
            if (lastSendState + delay > now || AppState.State != AppStateType.Ride )
                return;

            var data = trainingDataFactory.CreateRideData(main, all);
            if (data == null)
                return;

            RideDataChanged?.Invoke(this, new RideDataEventArgs(data));
            lastSendState = now;
        }

        public void SetGuiState(bool guiVisible)
        {
            const string actionName = nameof(SetGuiState);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.GuiVisible = guiVisible;
            });
        }

        /// <summary>
        /// Raises SendActionEvent directly without touching the stored app state; with no
        /// subscribers nothing happens.
        /// </summary>
        public void SendAction(SendActionType type, ISendActionData data)
        {
            SendActionEvent?.Invoke(this, new SendActionEventArgs(type, data));
        }

        public void SendFlashMessage(string message)
        {
            SendAction(SendActionType.FlashMessage, new FlashMessageSendActionData(message));
        }

        /// <summary>
        /// Replaces the whole state with a new session in the Loading phase, so anything set on the
        /// previous session (dialog, snapshots, gear and so on) is not carried over.
        /// </summary>
        private void StartTrainingSessionState(AppTrainingSessionType type, string itemId, int routeId, Guid sessionId)
        {
            // Clears a countdown left from an earlier session so the new one does not show it.
            countdownTimeToStart = -1;
            SetAppStateData(new AppTrainingSessionData { Phase = AppTrainingSessionPhaseType.Loading, Type = type, ItemId = itemId, RouteId = routeId, SessionId = sessionId });
        }

        /// <summary>
        /// Replaces the dialog outright, so data from a previously open dialog is discarded.
        /// </summary>
        public void SetTrainingSessionDialog(AppTrainingSessionDialogType type, IDialogData data = null)
        {
            const string actionName = nameof(SetTrainingSessionDialog);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.Dialog = new AppTrainingSessionDialogData
                {
                    Type = type,
                    Data = data
                };
            });
        }

        /// <summary>
        /// Unlike the non-generic overload, this keeps an existing dialog and its data and only
        /// changes the type; when no update function is given, the data stays as it was.
        /// </summary>
        public void SetTrainingSessionDialog<T>(AppTrainingSessionDialogType type, Action<T> updateFunc = null) where T : IDialogData, new()
        {
            const string actionName = nameof(SetTrainingSessionDialog);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.Dialog ??= new AppTrainingSessionDialogData();
                sessionData.Dialog.Type = type;

                if (updateFunc == null)
                    return;

                // A new T is only created when there is no data yet; existing data is cast to T,
                // and if it is another type the resulting InvalidCastException is caught and
                // logged by ChangeTrainingSessionData.
                sessionData.Dialog.Data ??= new T();
                updateFunc((T)sessionData.Dialog.Data);
            });
        }

        /// <summary>
        /// Closes the dialog only if it has the given type; the default None closes whatever is
        /// open. Example: with a dialog of some other type open, passing a different non-None type
        /// leaves it unchanged.
        /// </summary>
        public void CloseTrainingSessionDialog(AppTrainingSessionDialogType type = AppTrainingSessionDialogType.None)
        {
            const string actionName = nameof(CloseTrainingSessionDialog);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                // Ensures there is a dialog object to read Type from before comparing.
                sessionData.Dialog ??= new AppTrainingSessionDialogData();
                if (sessionData.Dialog.Type == type || type == AppTrainingSessionDialogType.None)
                {
                    sessionData.Dialog = new AppTrainingSessionDialogData
                    {
                        Type = AppTrainingSessionDialogType.None,
                        Data = null
                    };
                }
            });
        }

        public void SetCanTakeSnapshot(bool canTakeSnapshot)
        {
            const string actionName = nameof(SetCanTakeSnapshot);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.CanTakeSnapshot = canTakeSnapshot;
            });
        }

        public void SetCurrentVirtualGear(int currentGearIndex, int maxGearIndex)
        {
            const string actionName = nameof(SetCurrentVirtualGear);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.VirtualGearIndicator = new AppVirtualGearData
                {
                    CurrentGearIndex = currentGearIndex,
                    MaxGearIndex = maxGearIndex
                };
            });
        }

        /// <summary>
        /// Null removes the gear indicator, whereas SetCurrentVirtualGear always writes one.
        /// </summary>
        public void DisableVirtualGear()
        {
            const string actionName = nameof(DisableVirtualGear);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.VirtualGearIndicator = null;
            });
        }

        public void SetAreKudosAllowed(bool areKudosAllowd)
        {
            const string actionName = nameof(SetAreKudosAllowed);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.AreKudosAllowed = areKudosAllowd;
            });
        }
        
        public void SetCanSendKudos(bool canSendKudos)
        {
            const string actionName = nameof(SetCanSendKudos);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.CanSendKudos = canSendKudos;
            });
        }

        public void UpdateSnapshotsSelection(IEnumerable<string> snapshots)
        {
            const string actionName = nameof(UpdateSnapshotsSelection);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.SelectedSnapshots = snapshots;
            });
        }

        /// <summary>
        /// Writes both lists in one edit, so the client gets a single state change instead of two.
        /// </summary>
        public void UpdateSnapshots(IEnumerable<string> snapshots, IEnumerable<string> selectedSnapshots)
        {
            const string actionName = nameof(UpdateSnapshots);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.Snapshots = snapshots;
                sessionData.SelectedSnapshots = selectedSnapshots;
            });
        }

        /// <summary>
        /// Applies a phase and the fields that depend on it; every phase setter above uses it, so
        /// its rules hold for every phase change.
        /// </summary>
        private void SetDataForPhase(AppTrainingSessionData trainingSessionDataContext, AppTrainingSessionPhaseType phase)
        {
            // The countdown is sent in whole milliseconds, rounded half away from zero: 2.5 s
            // becomes 2500, and 1.2345 s becomes 1235 if the float holds exactly 1234.5 ms; for
            // every other phase, or when no countdown is pending, -1 is sent.
            if (countdownTimeToStart > 0 && phase == AppTrainingSessionPhaseType.Countdown)
            {
                trainingSessionDataContext.Countdown = Convert.ToInt32(Math.Round(countdownTimeToStart * 1000, MidpointRounding.AwayFromZero));
            }
            else
            {
                trainingSessionDataContext.Countdown = -1;
            }

            trainingSessionDataContext.Phase = phase;

            // Loading, Countdown and Summary carry no training state, so it is reset to None;
            // other phases keep whatever TrainingState already holds.
            switch (trainingSessionDataContext.Phase)
            {
                case AppTrainingSessionPhaseType.Loading:
                case AppTrainingSessionPhaseType.Countdown:
                case AppTrainingSessionPhaseType.Summary:
                    trainingSessionDataContext.TrainingState = AppStateTrainingState.None;
                    break;
            }

            // A summary survives only while the phase is Summary; switching to any other phase
            // drops it.
            if (phase != AppTrainingSessionPhaseType.Summary)
            {
                trainingSessionDataContext.Summary = null;
            }
        }

        /// <summary>
        /// Central store for the state: replaces AppState only when Equals reports a difference,
        /// and raises AppStateChanged when it changed or forceSend is set.
        /// </summary>
        private void SetAppStateData(IAppState newAppState, bool forceSend = false)
        {
            if (newAppState == null)
                throw new ArgumentNullException(nameof(newAppState));

            // For AppStateData, Equals compares only State, so a new NoRide state equals the
            // current NoRide state and is not stored.
            var stateChanged = !AppState.Equals(newAppState);
            if (stateChanged)
                AppState = newAppState;

            if (!forceSend && !stateChanged)
                return;

            // When nothing changed but the send was forced, the existing equal state is published.
            AppStateChanged?.Invoke(this, new AppStateEventArgs(AppState));
        }

        /// <summary>
        /// Returns null when the current state is not a training session, which
        /// ChangeTrainingSessionData uses to skip the edit.
        /// </summary>
        private AppTrainingSessionData CloneAppTrainingSessionData()
        {
            return this.AppState is AppTrainingSessionData appTrainingSessionData ? appTrainingSessionData.Clone() : null;
        }

        #region Events

        /// <summary>
        /// Invoked with the null-conditional operator, so raising any of these with no subscribers
        /// does nothing.
        /// </summary>
        public event EventHandler<AppStateEventArgs> AppStateChanged;
        public event EventHandler<RideDataEventArgs> RideDataChanged;
        public event EventHandler<SendActionEventArgs> SendActionEvent;


        #endregion

        public void SetEventResult(List<UserSplitResultContractData> allResults, UserSplitResultContractData userResult)
        {
            const string actionName = nameof(SetEventResult);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.EventResult = new AppTrainingSessionEventResult(userResult, allResults);
            });
        }

        public void SwitchWorkoutControlMode(ResistanceControlMode mode)
        {
            const string actionName = nameof(SwitchWorkoutControlMode);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.WorkoutControlMode = mode;
            });
        }

        /// <summary>
        /// Wraps the given riders in a new pace partner object each time, so every call replaces
        /// the previous set.
        /// </summary>
        public void SetPacePartners(IList<PacePartnerRider> riders)
        {
            const string actionName = nameof(SetPacePartners);
            ChangeTrainingSessionData(actionName, sessionData =>
            {
                sessionData.PacePartners = new AppTrainingSessionPacePartners(riders);
            });
        }
    }
}
