/*
 * Runs a training session through the states Prepared, Running, Paused and Finished, keeping a
 * TrainingTimer, a list of closed pauses and a dictionary of riders keyed by id that starts with
 * the main rider. Start, Pause, Resume and Finish each check the current state and return false
 * when the move doesn't apply; otherwise they move the timer, the state and the device set manager
 * together. Update is meant to be called repeatedly: it advances the riders, then throttles
 * resistance and virtual gear commands by training time and hands resistance to the derived
 * class's UpdateResistanceCycling. After Start or Resume a six-second ramp begins, read by derived
 * classes through RampProgress rising from 0 to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Message;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Timer;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Represents abstract base class for trainings with support for multiple riders.
    /// <typeparam name="TMainRider">Type of user training rider</typeparam>
    /// <typeparam name="TRider">Type of riders in the same training</typeparam>
    /// </summary>
    public abstract class BaseTraining<TMainRider, TRider> : EventAggregatorSubscriber, IRealRiderTraining<TMainRider>
        where TMainRider : TRider, IRealRider
        where TRider : IRider
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        #region Constants
        
        /// <summary>
        /// Least training time between two resistance updates; a failed update leaves the timestamp
        /// alone, so it is tried again on the next Update.
        /// </summary>
        private const double MinResistanceSetInterval = 1; //seconds
        private const double MinVirtualGearSetInterval = 1; //seconds
        /// <summary>
        /// Virtual gear is set only when at least half a second has passed since the last
        /// resistance set, so the two commands are not sent back to back.
        /// </summary>
        private const double MinTimeOffsetFromResistanceSet = 0.5; //seconds
        
        #endregion
        
        #region Protected fields
        
        protected readonly DeviceSetManager deviceSetManager;

        #endregion

        /// <summary>
        /// Written only through the State setter, which is what raises the change notifications.
        /// </summary>
        private TrainingState state;
        
        /// <summary>
        /// Snapshot of the timer's total time taken in Finish; TotalTime returns it once finished,
        /// so the value stays fixed after the timer is paused.
        /// </summary>
        private double totalTime;
        private readonly List<Pause> pauses;
        
        #region Timer Parameters
        
        public Guid TrainingSessionId { get; }
        public Guid TrainingActivityLocalId { get; }
        protected readonly IServerDateTimeProvider serverTimeSync;

        protected double RampDurationSeconds => 6.0f;
        
        /// <summary>
        /// Training time since the ramp started; before Start the stamp is positive infinity, so
        /// this is infinite, IsInRamp is false and RampProgress reports 1.
        /// </summary>
        private double SecondsSinceRampStart
        {
            get
            {
                if (double.IsPositiveInfinity(rampStartTimeStamp))
                {
                    return double.PositiveInfinity;
                }
                return TotalTime - rampStartTimeStamp;
            }
        }        
        
        private bool IsInRamp => SecondsSinceRampStart >= 0 && SecondsSinceRampStart < RampDurationSeconds;

        /// <summary>
        /// Example: 3 s after Resume gives 3 / 6 = 0.5; before the ramp or 6 s or more after it the
        /// result is 1.
        /// </summary>
        protected double RampProgress => !IsInRamp ? 1 : Math.Clamp(SecondsSinceRampStart / RampDurationSeconds, 0, 1);
        
        #endregion
        
        #region Resistance Control Fields

        /// <summary>
        /// Holds the main rider from the constructor plus riders added with AddRider, keyed by
        /// their Id.
        /// </summary>
        private readonly Dictionary<int, TRider> allRiders = new();

        private double rampStartTimeStamp = double.PositiveInfinity;

        /// <summary>
        /// Starting at double.MinValue makes the first throttle check pass as soon as the training
        /// is in progress.
        /// </summary>
        private double LastResistanceSetTimeStamp { get; set; } = double.MinValue;
        
        private double LastVirtualGearSetTimeStamp { get; set; } = double.MinValue;
        
        /// <summary>
        /// Events start as no-op delegates so they can be raised without a null check; StateChanged
        /// is set to null on dispose.
        /// </summary>
        public event Action<ITraining> StateChanged = _ => { };
        public event Action<TRider> RiderAdded = _ => { };
        public event Action<int> RiderRemoved = _ => { };

        #endregion

        #region Constructors
        
        /// <summary>
        /// The device set manager and server time provider come from the IoC container, and each
        /// instance gets a fresh local activity id.
        /// </summary>
        protected BaseTraining(TMainRider rider, Guid trainingSessionId, ActivityTrainingType type) : base()

        {
            TrainingSessionId = trainingSessionId;
            pauses = new List<Pause>();
            Timer = new TrainingTimer();
            State = TrainingState.Prepared;
            TrainingType = type;
            AnalyticTrainingType = type.ToAnalyticTrainingType();
            
            MainRider = rider;
            // The main rider is cast through object to store it under the TRider type the
            // dictionary holds.
            allRiders.Add(MainRider.Id, (TRider)(object)MainRider);

            deviceSetManager = IoC.Get<DeviceSetManager>();

            TrainingActivityLocalId = Guid.NewGuid();
            serverTimeSync =  IoC.Get<IServerDateTimeProvider>();
        }
        
        #endregion

        #region Properties
        
        /// <summary>
        /// Null-conditional, so this is null when no device set manager was resolved.
        /// </summary>
        public BikeDeviceSet DeviceSet => deviceSetManager?.BikeDeviceSet;
        
        public bool UsedSimulators => MainRider.UsedSimulators;

        public TMainRider MainRider { get; }

        public IEnumerable<TRider> AllRiders => allRiders.Values;

        /// <summary>
        /// Live timer value while running or paused; after Finish the snapshot taken there.
        /// </summary>
        public double TotalTime => IsFinished ? totalTime : Timer.TotalTime;

        /// <summary>
        /// Only pauses closed by Resume are in the list, so a pause still open, or one ended by
        /// Finish, is not in this sum.
        /// </summary>
        public double TotalPauseTime => Pauses.Sum(pause => pause.Duration);

        public double MovingTime => MainRider.TrainingTime;

        public IReadOnlyCollection<Pause> Pauses => pauses;
        public CareerTrainingSession CareerSession => MainRider.CareerSession;

        /// <summary>
        /// Publishes a TrainingStateChangedMessage on a background thread and raises StateChanged,
        /// but only when the value actually changes.
        /// </summary>
        public TrainingState State
        {
            get => state;

            private set
            {
                if (value != state)
                {
                    state = value;
                    messenger.PublishOnBackgroundThread(new TrainingStateChangedMessage(state));
                    StateChanged(this);
                }
            }
        }

        public DateTime StartTimeUtc { get; protected set; }
        
        public TrainingTimer Timer { get; }

        public double Time => Timer.Time;

        public bool IsPrepared => State == TrainingState.Prepared;
        public bool IsRunning => State == TrainingState.Running;
        public bool IsPaused => State == TrainingState.Paused;
        public bool IsFinished => State == TrainingState.Finished;
        public bool InProgress => IsRunning || IsPaused;

        #endregion
        
        public ActivityTrainingType TrainingType { get; }
        public AnalyticTrainingType AnalyticTrainingType { get; }

        /// <summary>
        /// Only from Prepared. The start time comes from the server time provider; any exception
        /// falls back to local UTC time with a warning.
        /// </summary>
        public virtual bool Start()
        {
            if (IsPrepared == false)
            {
                return false;
            }
            try
            {
                StartTimeUtc = serverTimeSync.ServerTimeUtc;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Training start time by NTP time failed. Falling back to not synced UTC time.");
                StartTimeUtc = DateTimeUtils.Now;
            }
            
            Timer.Start();
            State = TrainingState.Running;
            deviceSetManager.StartTraining();
            
            CareerSession?.Start(TrainingActivityLocalId);
            // Set after the timer starts so the ramp is measured from this moment of total time.
            rampStartTimeStamp = TotalTime;
            return true;
        }

        public bool Pause()
        {
            if (IsRunning == false)
            {
                return false;
            }

            Timer.Pause();
            State = TrainingState.Paused;
            deviceSetManager.PauseTraining();
            return true;
        }

        public bool Resume()
        {
            if (IsPaused == false)
            {
                return false;
            }

            // The Pause record is built before Timer.Resume, while the timer's last-pause values
            // still describe the pause that is ending. Example: paused at total time 120 s and now
            // at 150 s gives a duration of 30 s.
            var pauseOffsetMoving = Timer.LastPauseTime;
            var pauseOffsetElapsed = Timer.LastPauseTotalTime;
            var pauseDuration = Timer.TotalTime - Timer.LastPauseTotalTime;
            var pause = new Pause(pauseOffsetMoving, pauseOffsetElapsed, pauseDuration);
            pauses.Add(pause);
            
            Timer.Resume();
            State = TrainingState.Running;
            rampStartTimeStamp = TotalTime;
            // Resets moving-average windows where the pause exceeds 10% of the window size: a 30 s
            // pause resets sizes below 300, since 30 / wSize > 0.1 only then.
            MainRider.ResetMovingAverageStats(wSize => pauseDuration / wSize > 0.1);
            deviceSetManager.ResumeTraining();
            return true;
        }

        /// <summary>
        /// Allowed from Running or Paused. Passing true hands 100 to StopTraining, false hands
        /// null.
        /// </summary>
        public bool Finish(bool forceFlywheelStop = true)
        {
            if (IsRunning == false && IsPaused == false)
            {
                return false;
            }

            // Captured before the timer is paused so TotalTime keeps this value once State is
            // Finished.
            totalTime = Timer.TotalTime;
            Timer.Pause();
            Log.Info("Training will be finished [State: {State}, StartTimeUtc: {StartTimeUtc}, SessionId: {SessionId}, Type: {TrainingType}, StopDevices: {StopDevices}]", 
                State, StartTimeUtc, TrainingSessionId, TrainingType, forceFlywheelStop);

            State = TrainingState.Finished;
            deviceSetManager.StopTraining(forceFlywheelStop ? 100 : null);
            MainRider.Finish(Time);
            CareerSession?.Terminate();
            return true;
        }

        /// <summary>
        /// True only while in progress, with a resistance controller present and at least one
        /// second since the last successful set.
        /// </summary>
        private bool ShouldUpdateResistance()
        {
            if (InProgress == false
                || deviceSetManager.BikeDeviceSet?.ResistanceController == null)
            {
                return false;
            }

            return TotalTime - LastResistanceSetTimeStamp >= MinResistanceSetInterval;
        }
        
        /// <summary>
        /// A null resistance controller doesn't match the property pattern, so only a controller
        /// that reports SupportVirtualGearing false blocks here. Example: last resistance at 10.0
        /// s, last gear at 9.0 s; at 10.3 s the gear waits (0.3 &lt; 0.5), at 10.5 s it goes ahead.
        /// </summary>
        private bool ShouldUpdateVirtualGear()
        {
            if (InProgress == false
                || deviceSetManager.BikeDeviceSet?.RemoteControlController == null
                || deviceSetManager.BikeDeviceSet?.ResistanceController is { SupportVirtualGearing: false })
            {
                return false;
            }

            var timeFromLastGearSet = TotalTime - LastVirtualGearSetTimeStamp;
            var timeFromLastResistanceSet = TotalTime - LastResistanceSetTimeStamp;
            
            return timeFromLastGearSet >= MinVirtualGearSetInterval && timeFromLastResistanceSet >= MinTimeOffsetFromResistanceSet; 
        }

        /// <summary>
        /// Delegates to the main rider with moving time and total elapsed time.
        /// </summary>
        public Lap Lap()
        {
            return MainRider.Lap(Time, TotalTime);
        }

        public virtual void Update()
        {
            UpdateRiders(Time, Clock.Now.TotalSeconds);
            // Read once so both throttle timestamps in this Update use the same value.
            var currentTrainingTime = TotalTime;

            if (ShouldUpdateResistance())
            {
                // Update resistance levels and tell controller new value
                if (UpdateResistance())
                {
                    LastResistanceSetTimeStamp = currentTrainingTime;
                }
            }

            if (ShouldUpdateVirtualGear())
            {
                if (UpdateVirtualGear())
                {
                    LastVirtualGearSetTimeStamp = currentTrainingTime;
                }
            }
        }

        /// <summary>
        /// The base only advances the main rider and only while in progress; overrides can advance
        /// other riders too.
        /// </summary>
        protected virtual void UpdateRiders(double trainingTime, double clockTime)
        {
            if (!InProgress) return;
            MainRider.Update(trainingTime, clockTime);
        }

        /// <summary>
        /// Null riders and ids already present are ignored silently; RiderAdded is raised only on
        /// an actual insert.
        /// </summary>
        protected virtual void AddRider(TRider rider)
        {
            if (rider == null || allRiders.ContainsKey(rider.Id))
            {
                return;
            }

            allRiders.Add(rider.Id, rider);
            RiderAdded(rider);
        }

        /// <summary>
        /// RiderRemoved is raised only when the id was present.
        /// </summary>
        protected void RemoveRider(int riderId)
        {
            if (allRiders.ContainsKey(riderId))
            {
                allRiders.Remove(riderId);
                RiderRemoved(riderId);
            }
        }

        private bool UpdateResistance()
        {
            return deviceSetManager.BikeDeviceSet?.ResistanceController != null
                   && UpdateResistanceCycling(deviceSetManager.BikeDeviceSet.ResistanceController);
        }

        /// <summary>
        /// Applies only in Sim resistance mode with shifting active, and re-sends the current gear
        /// index; returning true advances the gear timestamp.
        /// </summary>
        private bool UpdateVirtualGear()
        {
            if (deviceSetManager.BikeDeviceSet?.ResistanceController is
                    { ResistanceMode: ResistanceMode.Sim } resistanceController &&
                resistanceController.ShiftingController?.ShiftingActive == true)
            {
                var shifting = deviceSetManager.BikeDeviceSet.ResistanceController.ShiftingController;
                shifting.SetGear(shifting.CurrentGear.Index);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Implemented by derived classes to compute and send resistance; returning true records
        /// the time so the one-second throttle starts again.
        /// </summary>
        protected abstract bool UpdateResistanceCycling([NotNull] ResistanceController controller);
        
        /// <summary>
        /// Passes the ids already in use to IdGenerator.
        /// </summary>
        protected int GenerateRiderId()
        {
            return IdGenerator.GenerateId(allRiders.Keys);
        }

        protected override void DoDisposeManaged()
        {
            // Dropping the event's delegates releases subscriber references before base disposal.
            StateChanged = null;
            base.DoDisposeManaged();
        }
    }
    /// <summary>
    /// Represents a cluster of riders on a route.
    /// </summary>
    public class RidersCluster
    {
        /// <summary>
        /// Creates a new cluster of riders.
        /// </summary>
        public RidersCluster(int count, double minDistance, double maxDistance, IRouteRider firstRider = null)
        {
            RidersCount = count;
            MinDistance = minDistance;
            MaxDistance = maxDistance;
            // MaxDistance is the front and MinDistance the rear. Example: min 100, max 160 gives
            // size 60 and center 130; the single-rider constructor gives size 0 with the center at
            // the rider.
            ClusterSize = MaxDistance - MinDistance;
            CenterDistance = MinDistance + ClusterSize / 2;
            FirstRider = firstRider;
        }
        
        /// <summary>
        /// Creates a new cluster of riders with a single named rider.
        /// </summary>
        public RidersCluster(IRouteRider rider) 
            : this(1, rider.RouteDistance, rider.RouteDistance, rider)
        {
        }
        
        #region Properties
        
        public int RidersCount { get; }
        
        public double ClusterSize { get; }
        
        public double MinDistance { get; }
        
        public double MaxDistance { get; }
        
        public double CenterDistance { get; }
        
        public IRouteRider FirstRider { get; }

        #endregion
    }
}
