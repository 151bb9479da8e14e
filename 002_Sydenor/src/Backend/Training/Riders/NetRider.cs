/*
 * Drives a remote multiplayer rider from network packets, smoothing its displayed position between
 * packets. Two entry points store packets: UpdateWithNetworkData for free rides and
 * UpdateWithNetworkEventData for online races, which also turns on race-only rules. Each stored
 * packet leaves behind its distance, its speed, and how old it was (riderDataDeltaTime plus the
 * time since riderDataTimestamp). UpdateCurrentValues, called each frame by the base class, turns
 * that into an estimated distance. It then nudges Speed so RouteDistance converges on the
 * estimate, or jumps when the gap is too large, and raises FinishLineCrossed when the route end is
 * first reached.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using MPCommon.Messages;
using NLog;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using PeldaRia.Trajectories;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Sydenor.Backend.Training.Riders
{
    public class NetRider : SydenorRider, IRouteRider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Distance gap beyond which UpdateCurrentValues jumps straight to the estimate instead of
        /// catching up by changing speed.
        /// </summary>
        private const double MaximalDistanceError = 25;

        /// <summary>
        /// Seconds over which a distance gap is spread when turned into a speed correction, so a 5
        /// gap adds 2 to the speed.
        /// </summary>
        private const double MinimizingDistanceErrorInterval = 2.5d;

        /// <summary>
        ///     Duration when to extrapolate speed from the last speed.
        /// </summary>
        private const double SpeedExtrapolationThreshold = 4d;

        private RiderRuntimeData riderData;
        private TimeSpan riderDataTimestamp;
        private double riderDataDeltaTime;
        private bool onlineRace;
        private double timeSinceOnlineRaceStart;
        private string nameShort;
        private string nameLong;
        private int lapCount;
        private double lapLength;
        private double estimatedDeltaDistance;
        private double deltaTimeForSpeedEstimate;

        
        /// <summary>
        /// Starts as a single-lap ride whose lap length is the route length, with FinishTime at
        /// double.MaxValue to mean "not finished".
        /// </summary>
        public NetRider(NetRiderSettings settings) : base(settings)
        {
            PeerId = settings.PeerId;
            FirebaseUid = settings.FirebaseUid;
            Route = settings.Route;
            RouteMaxSpeed = settings.RouteMaxSpeed;
            lapCount = 1;
            lapLength = settings.Route.Length;
            FinishTime = Double.MaxValue;
            Gender = settings.RiderGender;

            ForceMalePresetId = settings.ForceMalePresetId;
            ForceFemalePresetId = settings.ForceFemalePresetId;

            // A supplied avatar has the forced presets applied to it. Without one, a blank setup
            // gets the forced preset for the rider's gender, and only if that preset is set;
            // otherwise AvatarSetup stays null.
            if (settings.AvatarSetup.IsNullOrEmpty() == false)
            {
                var iAssetInstanceManager = IoC.Get<IAssetInstanceManager>();
                AvatarSetup = iAssetInstanceManager.ApplyForcedPreset(settings.AvatarSetup, ForceMalePresetId, ForceFemalePresetId);
            }
            else
            {
                int? presetId = Gender == UserGender.Male ? ForceMalePresetId : ForceFemalePresetId; 
                if (presetId != null)
                {
                    var iAssetInstanceManager = IoC.Get<IAssetInstanceManager>();
                    AvatarSetup = iAssetInstanceManager.ApplyForcedPreset(new UserAvatarSetup(), presetId.Value);
                }
            }
            
            RealityLevel = settings.RealityLevel;
            
            TrainerType = settings.TrainerType;
            RideMode = settings.RideMode;
        }

        /// <summary>
        /// Set at construction, so TimeSinceLastNetworkUpdate counts from the rider's creation
        /// until the first packet arrives.
        /// </summary>
        private TimeSpan networkUpdateTimestamp = Clock.Now;

        public int PeerId { get; private set; }

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public Trajectory Route { get; }

        public double RouteDistance { get; set; }

        /// <summary>
        /// With more than one lap, the cumulative RouteDistance is folded into the current lap;
        /// this value feeds the max-speed lookup and braking.
        /// </summary>
        public double LapDistance
        {
            get
            {
                if (lapCount > 1) return MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength);
                return RouteDistance;
            }
        }

        /// <summary>
        /// Also true when the packet status is Finished, even if the smoothed RouteDistance has not
        /// yet reached the route end.
        /// </summary>
        public bool IsAtFinish => RouteDistance >= Route.Length || Status == RiderStatus.Finished;

        
        public double FinishTime { get; private set; }

        public override string NameLong => nameLong;
        public override string NameShort => nameShort;

        /// <summary>
        ///     Has any data been received?
        /// </summary>
        public bool ReceivedRuntimeData => riderData != null;

        /// <summary>
        /// Before any packet arrives the rider counts as Waiting.
        /// </summary>
        public RiderStatus Status => riderData?.Status ?? RiderStatus.Waiting;

        public TimeSpan TimeSinceLastNetworkUpdate => Clock.Since(networkUpdateTimestamp);

        /// <summary>
        /// Packet age at arrival plus the seconds since it was stored, or 0 when nothing has been
        /// received.
        /// </summary>
        public double CurrentRiderDataDeltaTime
            => riderData == null ? 0 : riderDataDeltaTime + Clock.SecondsSince(riderDataTimestamp);

        public bool ShouldUpdateSpeed { get; set; } = true;

        /// <summary>
        /// Only a Running packet contributes speed; any other status gives 0, and the reported
        /// value is clamped to 0..60.
        /// </summary>
        private double RiderDataSpeed => riderData == null || riderData.Status != RiderStatus.Running
            ? 0
            : Math.Clamp(riderData.Speed, 0d, 60);

        /// <summary>
        /// NaN, not 0, signals "no value" when no packet has arrived or the rider is off road.
        /// </summary>
        private double Power
        {
            get
            {
                if (riderData == null) return double.NaN;
                if (Status == RiderStatus.Offroad) return double.NaN;
                return riderData.Power;
            }
        }

        private double Cadence
        {
            get
            {
                if (riderData == null) return double.NaN;
                if (Status == RiderStatus.Offroad) return double.NaN;
                // FF = 255 = 0xFF indicates an invalid cadence value
                // Well, has anyone ever seen such a high cadence value anywhere? :)
                if (riderData.CadenceInner == 255) return double.NaN;
                return riderData.CadenceInner;
            }
        }
        
        private int careerLevelIndex = -1;
        public override int CareerLevelIndex => careerLevelIndex;
        
        public int? ForceMalePresetId { get; set; }
        public int? ForceFemalePresetId { get; set; }
        
        public bool HiddenInRiderListViews { get; set; }
        
        public NetRiderTrainerType TrainerType{ get; private set; }
        
        public NetRiderRideMode RideMode { get; set; }
        
        public double RealityLevel { get; private set; }
        
        
        public void BackToStart()
        {
        }

        /// <summary>
        /// Lap length is kept separately from Route.Length because Route can span all laps while
        /// LapDistance needs the length of one lap.
        /// </summary>
        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        public void UpdateWithNetworkInfo(RiderInfo info, bool showRealName)
        {
            networkUpdateTimestamp = Clock.Now;

            AvatarUrl = info.AvatarUrl;
            UserColor = GetColorFromMPColor(info.Color);
            Ftp = info.Ftp;
            Weight = info.Weight;
            Username = info.Username;
            Gender = info.Gender == RiderGender.Male ? UserGender.Male : UserGender.Female;
            CountryCode = info.CountryCode;
            Team = info.Team;
            // 255 in the packet means no career level and maps to the same -1 the field starts
            // with.
            careerLevelIndex = info.CareerLevelIndex == 255 ? -1 : info.CareerLevelIndex;

            if (showRealName)
            {
                nameShort = RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, info.Username, info.Firstname,
                    info.Lastname);
                nameLong = RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, info.Username, info.Firstname,
                    info.Lastname);
            }
            else
            {
                nameShort = info.Username;
                nameLong = info.Username;
            }

            UserAvatarSetup avatarSetup = info.AvatarInfo.ToAvatarSetup();
            if (avatarSetup.IsNullOrEmpty() == false)
            {
                var iAssetInstanceManager = IoC.Get<IAssetInstanceManager>();
                AvatarSetup = iAssetInstanceManager.ApplyForcedPreset(avatarSetup, ForceMalePresetId, ForceFemalePresetId);
            }

            TrainerType = info.TrainerType.ToNetRiderTrainerType();
            RideMode = info.RideMode.ToNetRiderRideMode();
            RealityLevel = info.ToRealityLevel();
        }

        public void UpdateWithFinishTime(SplitResult finishSplit)
        {
            // Splits for another peer or with a non-positive time are ignored; UpdatePeerId keeps
            // PeerId current for this check after a rejoin.
            if (PeerId != finishSplit.PeerId || finishSplit.Time <= 0)
            {
                Log.WarnOncePerUserOrDebug(exception: null,
                    message: () => $"Invalid finish split. PeerId mismatch or finish time is less than or equal to 0. PeerId: {finishSplit.PeerId}, Time: {finishSplit.Time}",
                    domainObjects: finishSplit.PeerId);

                return;
            }

            networkUpdateTimestamp = Clock.Now;

            if (riderData == null)
            {
                Log.WarnOncePerUserOrDebug(exception: null,
                    message: () => "Rider data was null and is being initialized.",
                    domainObjects: finishSplit.PeerId);
                
                riderData = new RiderRuntimeData(); // Initialize if riderData is null
            }

            // The split time is capped at int.MaxValue so the cast cannot overflow.
            riderData.Time = (int)(finishSplit.Time > int.MaxValue ? int.MaxValue : finishSplit.Time);

            // Finishing from a split happens only in an online race, only once, and only after the
            // smoothed distance has reached the route end. FinishTime uses the same 0.001 scaling
            // applied to packet times elsewhere.
            if (onlineRace && riderData.Status != RiderStatus.Finished && RouteDistance >= Route.Length)
            {
                Log.Debug(
                    "Rider status updated to 'Finished'. Finish time: {FinishSplitTime}, Route distance: {RouteLength}.",
                    finishSplit.Time, Route.Length);
                
                riderData.Status = RiderStatus.Finished;
                FinishTime = 0.001 * finishSplit.Time;

                RouteDistance = Route.Length;
            }
        }

        public void UpdateWithNetworkData(RiderRuntimeData data)
        {
            // first lap is at 13km and the second lap is at 10km then even if we receive packet of 13km after we receive packet of
            // 10km we do not want to accept it because rider already finished the race and it would cause weird behaviour.
            if (data.Status == RiderStatus.Finished && data.Distance < Route.Length - 0.001) return;
            
            networkUpdateTimestamp = Clock.Now;
            // Plain data packets switch the rider back to free-ride rules, so no start wait, jumps
            // in both directions, and no race finish time.
            onlineRace = false;
            // The extrapolated distance is reset only when the reported distance changes, so a
            // repeated packet with the same distance keeps the distance already built up.
            bool hasNewDistance = riderData == null || riderData.Distance != data.Distance;
            riderData = data;

            riderDataTimestamp = Clock.Now;
            // In this mode the packet's Time is read as its age in seconds after scaling.
            riderDataDeltaTime = 0.001 * data.Time;

            if (hasNewDistance)
            {
                // Seeds the extrapolation as speed times age, for example speed 8 and age 0.5 give
                // 4; a non-positive age gives 0.
                estimatedDeltaDistance = riderDataDeltaTime > 0 ? RiderDataSpeed * riderDataDeltaTime : 0;
            }
        }

        public void SetNetworkUpdateTimestampManually(TimeSpan newUpdateTimeSpan)
        {
            // this is used when rejoining the race.
            networkUpdateTimestamp = newUpdateTimeSpan;
        }

        public void UpdateWithNetworkEventData(RiderRuntimeData data, double timeSinceStart)
        {
            networkUpdateTimestamp = Clock.Now;
            onlineRace = true;
            timeSinceOnlineRaceStart = timeSinceStart;

            // Running packets no newer than the stored one are dropped, because event packets can
            // arrive out of order. Packets with any other status always pass so that stops and
            // finishes are never lost.
            if (riderData != null && data.Time <= riderData.Time && data.Status == RiderStatus.Running) return;

            // The first packet places the rider directly at its reported distance instead of
            // letting it glide up from 0.
            if (riderData == null) RouteDistance = data.Distance;

            bool hasNewDistance = riderData == null || riderData.Distance != data.Distance;
            riderData = data;
            riderDataTimestamp = Clock.Now;
            // Age is how far the race clock is past the packet's time stamp; with timeSinceStart
            // 120 and Time 118500 it is 1.5 seconds.
            riderDataDeltaTime = timeSinceStart - 0.001 * riderData.Time;

            if (hasNewDistance)
            {
                estimatedDeltaDistance = riderDataDeltaTime > 0 ? RiderDataSpeed * riderDataDeltaTime : 0;
            }

            // Checked after the packet is stored, so a Finished status alone is enough, and the
            // finish time comes from the packet rather than from local time.
            if (IsAtFinish)
            {
                FinishTime = 0.001 * riderData.Time;
            }

        }

        public override bool SupportAttribute(SydenorAttribute attribute)
            => attribute == SydenorAttribute.Speed
               || attribute == SydenorAttribute.Power
               || attribute == SydenorAttribute.Cadence;

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            return attribute switch
            {
                SydenorAttribute.Cadence => Cadence,
                SydenorAttribute.Speed => Speed,
                SydenorAttribute.Power => Power,
                SydenorAttribute.Distance => RouteDistance,
                SydenorAttribute.Latitude => this.Route?.GetLatLon(RouteDistance).x ?? double.NaN,
                SydenorAttribute.Longitude => this.Route?.GetLatLon(RouteDistance).y ?? double.NaN,
                _ => double.NaN
            };
        }

        public UserAvatarSetup AvatarSetup { get; protected set; }
        public bool IsPriorityRider { get; set; }
        
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // Do not compute for huge refsms.
            if (deltaTime <= 0 || deltaTime > 1f) return;

            // Until a packet has arrived there is nothing to estimate from, and the rider stays
            // put.
            if (riderData == null) return;

            double currentTime = lastUpdateTime;
            // Without a max-speed profile the limit falls back to 60, the same ceiling
            // RiderDataSpeed clamps to.
            double maxSpeedAtDistance = RouteMaxSpeed?.GetMaxSpeedAtDistance(LapDistance) 
                                        ?? 60d;
            
            // Packet age at arrival plus the time since it was stored, compared with
            // SpeedExtrapolationThreshold to choose between trusting the packet and running
            // physics.
            double timeSinceNetworkUpdate = riderDataDeltaTime + (currentTime - riderDataTimestamp.TotalSeconds);

            // Wait for the rider to start the race
            if (riderData.Status == RiderStatus.Waiting)
            {
                // Free rides never leave Waiting on their own; in a race the rider starts moving
                // once the race clock passes zero, using physics from its last power.
                if (onlineRace == false) return;

                // Not starting the race yet
                if (timeSinceOnlineRaceStart + (currentTime - riderDataTimestamp.TotalSeconds) <= 0) return;

                // We are starting the race, so update speed then proceed for updating other internal values.
                Speed = CalculateSpeed(deltaTime);
            }

            // ReSharper disable once CompareOfFloatsByEqualityOperator
            else if (timeSinceNetworkUpdate < SpeedExtrapolationThreshold)
            {
                // We received network event
                // so use speed obtained from the rider
                Speed = RiderDataSpeed;

                // Packet speed times packet age replaces, rather than adds to, the earlier
                // extrapolation while packets are fresh.
                if (riderData.Status == RiderStatus.Running)
                {
                    estimatedDeltaDistance = Speed * Math.Max(0, timeSinceNetworkUpdate);
                }

                // Reset when we receive new network event.
                deltaTimeForSpeedEstimate = 0f;
            }
            else
            {
                // If no event is received for a certain amount of time, 
                // need to extrapolate speed from the last speed.
                deltaTimeForSpeedEstimate += deltaTime;

                // We want to update speed when a certain amount of time has passed.
                if (ShouldUpdateSpeed)
                {
                    // Time has passed. Compute the speed.
                    double speed = CalculateSpeed(deltaTimeForSpeedEstimate);
                    // After the threshold, speed comes from the physical model over the
                    // accumulated time. If ShouldUpdateSpeed is false, that time keeps building up
                    // and is used in one step on the next update.
                    Speed = TryApplyBraking(speed, LapDistance, maxSpeedAtDistance);
                    deltaTimeForSpeedEstimate = 0f;
                }
                
                if (riderData.Status == RiderStatus.Running)
                {
                    // Extrapolated distance grows every frame while packets are stale, so the
                    // estimate keeps moving at the last computed speed.
                    estimatedDeltaDistance += Speed * deltaTime;
                }
            }

            // Example: RouteDistance 100, Speed 10 and deltaTime 0.1 against an estimate of 105
            // give an error of 4 and a correction of 1.6. The rider then moves at 11.6 (capped by
            // the route limit) to 101.16.
            double estimatedDistance = GetEstimatedDistance();
            double distanceError = estimatedDistance - (RouteDistance + Speed * deltaTime);
            double errorSpeed = distanceError / MinimizingDistanceErrorInterval;
            double corrected = Math.Clamp(Speed + errorSpeed, 0d, maxSpeedAtDistance);

            // In a race only a forward gap above 25 causes a jump, so a rider ahead of its
            // estimate slows down (corrected is floored at 0) and is never snapped backward. In
            // free rides a gap of more than 25 in either direction jumps.
            bool teleporting = onlineRace
                ? distanceError > MaximalDistanceError
                : Math.Abs(distanceError) > MaximalDistanceError;

            double oldDistance = RouteDistance;
            double dest = teleporting ? estimatedDistance : (RouteDistance + corrected * deltaTime);
            // Distance never goes past the route end, which is what makes the crossing test below
            // fire only once.
            RouteDistance = Math.Min(dest, Route.Length);

            if (oldDistance < Route.Length && RouteDistance >= Route.Length)
            {
                // In a race the local finish time is training time plus the start offset; a later
                // finish split or event packet can overwrite it.
                if (onlineRace) FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed?.Invoke(this);
            }
        }

        /// <summary>
        /// Target distance that UpdateCurrentValues steers toward: 0 while waiting, the reported
        /// distance when stopped, and the route end once finished.
        /// </summary>
        private double GetEstimatedDistance()
        {
            if (riderData == null || riderData.Status == RiderStatus.Waiting) return 0d;
            if (riderData.Status == RiderStatus.Stopped) return riderData.Distance;
            if (riderData.Status == RiderStatus.Finished) return Route.Length;

            // If the rider is riding, we need to add the estimated delta distance invdependent of the actual state of the rider
            // If the state switches from Running to Stopped we want to cruise to a stop.
            if (riderData.Status == RiderStatus.Running)
            {
                // Only Running adds extrapolation, and a negative value is ignored, so the
                // estimate never falls behind the reported distance.
                return riderData.Distance + Math.Max(0, estimatedDeltaDistance);
            }
            
            // Other statuses, such as Offroad, hold the reported distance with no extrapolation.
            return riderData.Distance;
        }

        /// <summary>
        /// Missing or negative power is treated as 0, so a rider without valid data rolls down
        /// under physics alone; without a PhysicalModel the speed is 0.
        /// </summary>
        private double CalculateSpeed(double deltaTime)
        {
            if (PhysicalModel == null) return 0d;

            double power = Power;
            if (double.IsNaN(power) || power < 0) power = 0d;
            double slope = Route.GetSlopeFast(RouteDistance);

            return PhysicalModel.CalculateSpeedNetRider(Speed, power, slope, deltaTime);
        }

        public event Action<IRouteRider> FinishLineCrossed = _ => { };

        /// <summary>
        /// Scales 0..255 color channels to Unity's 0..1 range.
        /// </summary>
        private static Color GetColorFromMPColor(MPColor c) => new(c.R / 255f, c.G / 255f, c.B / 255f);

        public void UpdatePeerId(int newPeerId)
        {
            this.PeerId = newPeerId;
        }
    }
}
