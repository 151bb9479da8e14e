using System;
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// The user's rider on a route. Each update turns the power (W) into speed through the physical
    /// model on the slope under the rider and moves it along the route; ActivityDistance, Climb and
    /// Descend count only what was ridden, not jumps. With SetMultiLap the route is ridden lapCount
    /// times; RouteDistance counts over all laps.
    /// </summary>
    public abstract class BaseRouteRider : RealRider, IRouteRider
    {
        private int lapCount = 1;
        private double lapLength;
        private double routeDistance;
        private double nextSampleTime;

        protected BaseRouteRider(RiderSettings settings, int id) : base(settings)
        {
            riderId = id;
            Route = settings.Route;
            RouteMaxSpeed = settings.RouteMaxSpeed;
            lapLength = Route?.Length ?? 0;
        }

        public override int Id => riderId;
        public Trajectory Route { get; }
        public UserAvatarSetup AvatarSetup { get; set; }
        public bool HiddenInRiderListViews { get; set; }
        public double Climb { get; private set; }
        public double Descend { get; private set; }
        public double Slope { get; private set; }
        /// <summary>The steepest slope ridden so far, as a fraction like Slope.</summary>
        public double MaxSlope { get; private set; }
        public double Power { get; private set; }

        public double RouteDistance
        {
            get => routeDistance;
            set
            {
                var old = routeDistance;
                routeDistance = value;
                OnRouteDistanceJump(old, value);
            }
        }

        /// <summary>Called when the route distance is set from outside (a jump, not riding).</summary>
        protected virtual void OnRouteDistanceJump(double oldDistance, double newDistance) { }

        public double LapDistance => lapLength > 0 ? routeDistance % lapLength : routeDistance;
        public bool IsAtFinish => lapLength > 0 && routeDistance >= lapLength * lapCount;

        /// <summary>Raised once as riding (not a jump) brings the rider to the finish.</summary>
        public event Action<IRouteRider> FinishLineCrossed;

        /// <summary>Power (W) the rider pushes now.</summary>
        protected abstract double GetPower();

        protected virtual double DraftingFactor => DraftingController?.AirSaving ?? 0;

        /// <summary>The drafting factor the rider rides with now, for riders that follow its physics.</summary>
        public double CurrentDraftingFactor => DraftingFactor;

        /// <summary>Scale of the forces the rider rides against (a group ride's magnet).</summary>
        protected virtual double ForceReduction => 1;

        /// <summary>Called once a second of training time, after the base samples are added.</summary>
        protected virtual void OnSample() { }

        public void SetMultiLap(int count, double length)
        {
            lapCount = Math.Max(1, count);
            lapLength = length;
        }

        public virtual void BackToStart() => routeDistance = 0;

        public override double GetCurrentValue(SydenorAttribute attribute) => attribute switch
        {
            SydenorAttribute.Power => Power,
            SydenorAttribute.Speed => Speed,
            SydenorAttribute.Distance => ActivityDistance,
            SydenorAttribute.RouteDistance => RouteDistance,
            SydenorAttribute.Slope => Slope,
            SydenorAttribute.Altitude => Route?.GetElevation(LapDistance) ?? double.NaN,
            SydenorAttribute.Ftp => Ftp,
            SydenorAttribute.WKG => Weight > 0 ? Power / Weight : double.NaN,
            _ => double.NaN
        };

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            if (Route == null || deltaTrainingTime <= 0)
                return;
            Power = Math.Max(0, GetPower());
            Slope = Route.GetSlope(LapDistance);
            MaxSlope = Math.Max(MaxSlope, Slope);
            var speed = PhysicalModel.CalculateSpeed(Speed, Power / ForceReduction, Slope, DraftingFactor, deltaTrainingTime);
            Speed = TryApplyBraking(Math.Max(0, speed), LapDistance);
            var step = Speed * deltaTrainingTime;
            var startElevation = Route.GetElevation(LapDistance);
            var wasAtFinish = IsAtFinish;
            routeDistance += step;
            ActivityDistance += step;
            var rise = Route.GetElevation(LapDistance) - startElevation;
            // Crossing a lap start jumps the elevation back; that is no climb.
            if (Math.Abs(rise) < step)
            {
                if (rise > 0) Climb += rise; else Descend -= rise;
            }
            OnRidden(Power, deltaTrainingTime, LapDistance);
            if (!wasAtFinish && IsAtFinish)
                FinishLineCrossed?.Invoke(this);
            // One sample a second of training time, as activities store their time series.
            if (TrainingTime >= nextSampleTime)
            {
                nextSampleTime = Math.Floor(TrainingTime) + 1;
                AddSample(SydenorAttribute.Power, Power);
                AddSample(SydenorAttribute.Speed, Speed);
                AddSample(SydenorAttribute.Distance, ActivityDistance);
                // What the rider's sensors read now; NaN (no reading) keeps the second's place.
                AddSample(SydenorAttribute.HeartRate, GetCurrentValue(SydenorAttribute.HeartRate));
                AddSample(SydenorAttribute.Cadence, GetCurrentValue(SydenorAttribute.Cadence));
                CareerSession?.UpdateAchievements(ActivityDistance, Climb, TrainingTime, BurnedKCal);
                OnSample();
            }
        }
    }
}
