/*
 * Drives a locally simulated rider along a route trajectory. Its position is RouteDistance, which
 * wraps modulo the lap length into LapDistance, and LapDistance is used to sample the route's
 * slope and elevation. Each update with a positive training-time step calls Move until the rider
 * reaches lapLength × lapCount, and the first update that crosses that point records FinishTime.
 * Subclasses may override Move to take power, speed or distance from elsewhere.
 */
using System;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Riders.Settings;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// A rider simulated on this machine. By default it rides its Power (W) through the physical
    /// model on the route's slope, scaled by RealityLevel and ForceReductionCoefficient and eased
    /// by DraftingParameter; its controller sets Power, Speed and RouteDistance from outside.
    /// </summary>
    public abstract class ArtificialRouteRider : SydenorRider, IRouteRider
    {
        /// <summary>
        /// lapCount and lapLength together set the finish line; by default that is one lap of the
        /// whole route.
        /// </summary>
        private int lapCount = 1;
        private double lapLength;

        protected ArtificialRouteRider(ArtificialRiderSettings settings) : base(settings)
        {
            Route = settings.Route;
            RouteMaxSpeed = settings.RouteMaxSpeed;
            AvatarSetup = settings.AvatarSetup;
            lapLength = Route?.Length ?? 0;
        }

        /// <summary>
        /// Reads and writes the base class's riderId field.
        /// </summary>
        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public Trajectory Route { get; }
        public UserAvatarSetup AvatarSetup { get; }
        public double RouteDistance { get; set; }
        /// <summary>
        /// For example, with a 5000 m lap, a RouteDistance of 12300 gives a LapDistance of 2300.
        /// With no positive lap length, the full distance is used.
        /// </summary>
        public double LapDistance => lapLength > 0 ? RouteDistance % lapLength : RouteDistance;
        /// <summary>
        /// A lap length of 0 or less means the rider never finishes. With 3 laps of 5000 m, the
        /// finish is at 15000.
        /// </summary>
        public bool IsAtFinish => lapLength > 0 && RouteDistance >= lapLength * lapCount;
        public double FinishTime { get; private set; } = double.NaN;
        public bool HiddenInRiderListViews { get; set; }

        /// <summary>
        /// Hides the base Speed so controllers and Move can set it; reads and writes go to
        /// base.Speed.
        /// </summary>
        public new double Speed
        {
            get => base.Speed;
            set => base.Speed = value;
        }

        public double Power { get; set; }
        public double Cadence { get; set; }
        public double RealityLevel { get; set; } = 1;
        public double DraftingParameter { get; set; }
        public double ForceReductionCoefficient { get; set; } = 1;

        /// <summary>
        /// Resets the position and clears FinishTime, so the rider can finish again.
        /// </summary>
        public virtual void BackToStart()
        {
            RouteDistance = 0;
            FinishTime = double.NaN;
        }

        /// <summary>
        /// A count below 1 becomes 1. The length is taken as given.
        /// </summary>
        public void SetMultiLap(int count, double length)
        {
            lapCount = Math.Max(1, count);
            lapLength = length;
        }

        /// <summary>
        /// An attribute counts as supported only when its current value is not NaN, so WKG is
        /// unsupported while Weight is 0.
        /// </summary>
        public override bool SupportAttribute(SydenorAttribute attribute) => !double.IsNaN(GetCurrentValue(attribute));

        public override double GetCurrentValue(SydenorAttribute attribute) => attribute switch
        {
            SydenorAttribute.Power => Power,
            SydenorAttribute.Speed => Speed,
            SydenorAttribute.Cadence => Cadence,
            SydenorAttribute.Distance or SydenorAttribute.RouteDistance => RouteDistance,
            SydenorAttribute.Slope => Route?.GetSlope(LapDistance) ?? double.NaN,
            SydenorAttribute.Altitude => Route?.GetElevation(LapDistance) ?? double.NaN,
            SydenorAttribute.Ftp => Ftp,
            SydenorAttribute.WKG => Weight > 0 ? Power / Weight : double.NaN,
            _ => double.NaN
        };

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // Nothing moves without a route, on a zero or negative step, or once the finish is
            // reached. This keeps the rider from moving past the finish.
            if (Route == null || deltaTrainingTime <= 0 || IsAtFinish)
            {
                return;
            }
            Move(deltaTrainingTime);
            // The NaN check keeps the first recorded finish time.
            if (IsAtFinish && double.IsNaN(FinishTime))
            {
                FinishTime = TrainingTime;
            }
        }

        /// <summary>Moves the rider over one step of training time (s).</summary>
        protected virtual void Move(double deltaTrainingTime)
        {
            // For example, an 8% slope with RealityLevel 0.5 and ForceReductionCoefficient 1 is
            // ridden as 4%.
            var slope = Route.GetSlope(LapDistance) * RealityLevel * ForceReductionCoefficient;
            // Negative power is treated as 0, and a negative computed speed is clamped to 0 before
            // braking is applied.
            var speed = PhysicalModel.CalculateSpeed(Speed, Math.Max(0, Power), slope, DraftingParameter, deltaTrainingTime);
            Speed = TryApplyBraking(Math.Max(0, speed), LapDistance);
            // Advances by speed × step. For example, 10 m/s over 0.5 s adds 5 m.
            RouteDistance += Speed * deltaTrainingTime;
        }
    }
}
