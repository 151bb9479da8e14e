/*
 * Extends event training for group rides that follow a leader, either a virtual leader among the
 * virtual riders or a networked rider matched by the event's leader id. In Magnet mode, Start
 * builds a MagnetRealityCalculator for a main rider who is not the leader. After that, each
 * Update, at most every half second of moving time, recomputes the main rider's RideReality and
 * may move the rider to just behind the leader. Update also raises TrainingCompleted once when the
 * main rider reaches the finish, and PowerSaving turns the average reality level samples into a
 * saved share.
 */
using System;
using System.Linq;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils.Clocks;
using MPCommon.Messages;
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Represents group-ride training (route training with bunch of riders where one of them is LEADER).
    /// </summary>
    public class GroupRideTraining : EventTraining, IRouteRiderProvider
    {
        #region Fields
        
        /// <summary>
        /// Least moving time in seconds between two ride reality recomputations.
        /// </summary>
        private const double RideRealitySamplingGap = 0.5;
        /// <summary>
        /// Teleporting needs the main rider's current power to be above this value.
        /// </summary>
        private const int TeleportPowerThreshold = 10;
        
        #endregion

        #region Fields
        
        private MagnetRealityCalculator magnetCalculator;
        private bool useTeleport;

        private double lastRideRealityUpdateTimestamp = double.MinValue;

        #endregion

        #region Constructors

        /// <summary>
        /// New instance.
        /// </summary>
        public GroupRideTraining(RouteRider rider, Guid trainingSessionId, RouteDetail route, EventGroupRideDetail eventData)
            : base(rider, trainingSessionId, route, eventData.StartTimeUtc, eventData.Laps,
                ActivityTrainingType.GroupRide)
        {
            GroupRide = eventData;
            if (GroupRide.Mode == GroupRideMode.Magnet)
            {
                // Gives the rider a default ride reality from construction on, before Start
                // creates the calculator.
                MainRider.RideReality = GroupRideReality.CreateDefault();
            }
        }
        
        #endregion

        #region Methods
        
        public string GetLeaderId() => GroupRide.LeaderId;

        /// <summary>
        /// Compared against RideReality.TimeGap and MaxMagnetTimeGap, so it shares their units.
        /// </summary>
        private double GetMagnetModeTeleportGap()
        {
            return 60;
        }
        
        /// <summary>
        /// A null GroupRide counts as Magnet mode.
        /// </summary>
        private GroupRideMode GetMode() => GroupRide?.Mode ?? GroupRideMode.Magnet;

        #endregion

        #region Properties
        
        /// <summary>
        /// True only after Start created a calculator, while Running, and more than 0.5 of Time
        /// after the last recompute; the stamp starts at MinValue so the first check passes.
        /// </summary>
        private bool UpdateMagnet => magnetCalculator != null && 
               State == TrainingState.Running && 
               Time - lastRideRealityUpdateTimestamp > RideRealitySamplingGap;

        /// <summary>
        /// Needs teleport enabled at Start, a time gap above 60 and power above 10.
        /// </summary>
        private bool UseTeleport => useTeleport && 
                                    RideReality.TimeGap > GetMagnetModeTeleportGap() && 
                                    MainRider.GetCurrentValue(SydenorAttribute.Power) > TeleportPowerThreshold;

        public double MaxMagnetTimeGap => magnetCalculator?.MaxMagnetTimeGap ?? 0f;

        public double PowerSaving
        {
            // Example: a reality average of 0.8 gives percent 80 and a result of 0.2; 0.825
            // truncates to 82 giving 0.18; with no buffer the result is 0.
            get
            {
                var percent = 100;
                if (MainRider.SamplesBuffers.TryGetValue(SydenorAttribute.RealityLevel, out var realityBuffer))
                {
                    percent = (int)(100 * realityBuffer.Average);
                }

                return (100 - percent) / 100f;
            }
        }

        /// <summary>
        /// Gets a group ride object.
        /// </summary>
        public EventGroupRideDetail GroupRide { get; }

        /// <summary>
        /// Gets a group ride LEADER.
        /// </summary>
        public IRouteRider Leader => (IRouteRider) VirtualLeader ?? NetLeader;

        /// <summary>
        /// Prefers the virtual leader's distance attribute, then the network leader's route
        /// distance, else 0.
        /// </summary>
        public double LeaderRouteDistance()
        {
            return VirtualLeader?.GetCurrentValue(SydenorAttribute.Distance) ??
                   NetLeader?.RouteDistance ?? 0.0;
        }

        private VirtualRider VirtualLeader => VirtualRiders.Values.FirstOrDefault(r => r.RiderType == VirtualRiderType.VirtualLeader);

        private NetRider NetLeader => GetNetRiderByFirebaseUid(GetLeaderId());

        /// <summary>
        /// If LEADER finished a route.
        /// </summary>
        public bool LeaderFinished { get; set; } = false;

        public GroupRideReality RideReality
        {
            get => MainRider.RideReality;
        }

        public bool IsCompleted => MainRider.IsAtFinish;

        /// <summary>
        /// Raised once, on the update in which the ride becomes completed.
        /// </summary>
        public event EventHandler TrainingCompleted;
        /// <summary>
        /// Set on the first raise so TrainingCompleted fires only once per training instance.
        /// </summary>
        private bool completedRaised;
        
        #endregion

        #region IRouteRiderProvider
        
        IRouteRider IRouteRiderProvider.GetRider(string firebaseUid)
        {
            // The main rider is matched by uid; any other uid is looked up among the network
            // riders.
            if (firebaseUid == MainRider.FirebaseUid)
            {
                return MainRider;
            }

            return GetNetRiderByFirebaseUid(firebaseUid);
        }

        #endregion

        public bool IsLeader(NetRider rider)
        {
            // A null rider compares against a null uid, which gives false.
            return GetLeaderId().Equals(rider?.FirebaseUid);
        }
        
        public override void Update()
        {
            // The base update runs first so rider distances and the finish flag are current before
            // the completion and magnet checks.
            base.Update();

            if (IsCompleted && !completedRaised)
            {
                completedRaised = true;
                TrainingCompleted?.Invoke(this, EventArgs.Empty);
            }
            
            if (UpdateMagnet)
            {
                lastRideRealityUpdateTimestamp = Time;

                // Teleportation logic
                if (UseTeleport)
                {
                    if (Leader != null)
                    {
                        // Places the main rider 1 behind the leader's route distance.
                        MainRider.RouteDistance = Leader.RouteDistance - 1;
                    }
                }

                MainRider.RideReality = magnetCalculator.ComputeRideReality();
            }
        }

        public override bool Start()
        {
            var result = base.Start();
            if (result && 
                GetMode() == GroupRideMode.Magnet && 
                MainRider.FirebaseUid != GetLeaderId())
            {
                // Offset between the event clock and moving time, handed to the calculator.
                double eventTimestamp = EventTime - Time;

                var spline = MagnetRealityCalculator.GetDefaultForceReductionSpline();

                if (VirtualLeader != null)
                {
                    magnetCalculator = new MagnetRealityCalculator(MainRider.FirebaseUid, VirtualLeader, this, eventTimestamp, spline);             
                }
                else
                {
                    magnetCalculator = new MagnetRealityCalculator(MainRider.FirebaseUid, GetLeaderId(), this, eventTimestamp, spline);   
                }

                // Enabled only when the calculator's maximum gap is positive and below 60.
                // Example: 30 enables it; 0 or 90 leaves it off.
                useTeleport = GetMagnetModeTeleportGap() > magnetCalculator?.MaxMagnetTimeGap
                    && magnetCalculator?.MaxMagnetTimeGap > 0;

                // When the leader is already past distance 100, the main rider starts level with
                // the leader.
                if (useTeleport && Leader?.RouteDistance > 100)
                {
                    MainRider.RouteDistance = Leader.RouteDistance;
                }
            }
            return result;
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var analyticsData = base.GetAnalyticsData();
            // Adds the event id to the data from the base.
            analyticsData.EventId = GroupRide?.Id;
            return analyticsData;
        }

        public override MpRideMode GetRideMode() => MpRideMode.GroupRide;
    }
}
