/*
 * Holds the state that every rider shares. The constructor builds the physics model from the
 * weight and bike. Update turns absolute training and clock times into per-call steps for the
 * subclass's UpdateCurrentValues. TryApplyBraking caps a speed at the route's limit and records
 * whether it did.
 */
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Base of all riders. Update takes the training time and the clock time (s) and hands the
    /// steps since the previous update to UpdateCurrentValues; the first update has no step.
    /// </summary>
    public abstract class SydenorRider
    {
        protected int riderId;

        /// <summary>
        /// NaN means no update has happened yet, so the first Update gives a clock step of 0
        /// instead of the whole clock time.
        /// </summary>
        protected double lastUpdateTime = double.NaN;

        protected SydenorRider(RiderSettings settings)
        {
            Weight = settings.Weight;
            // Without bike properties the rider uses the default road bike, so the physics model
            // always has one.
            BikePhysicalModel = settings.BikePhysicalModelProperties ?? BikePhysicalModelProperties.DefaultRoad;
            PhysicalModel = new RiderPhysics(Weight, BikePhysicalModel);
        }

        public string FirebaseUid { get; internal set; }
        public string Username { get; protected set; }
        public abstract string NameShort { get; }
        public abstract string NameLong { get; }
        public string Team { get; protected set; }
        public string CountryCode { get; protected set; }
        public UserGender Gender { get; protected set; }
        public Color UserColor { get; protected set; }
        public double Ftp { get; protected set; }
        public double Weight { get; protected set; }
        public string AvatarUrl { get; protected set; }
        public virtual int CareerLevelIndex => 0;
        public int NetRank { get; set; }
        public bool IsPriorityRider { get; set; }
        public double Speed { get; protected set; }
        public double TrainingTime { get; private set; }
        public double StartTimeOffset { get; set; }
        public RiderPhysics PhysicalModel { get; }
        public BikePhysicalModelProperties BikePhysicalModel { get; }
        public IRouteMaxSpeed RouteMaxSpeed { get; protected set; }
        public bool IsBraking { get; private set; }

        public abstract bool SupportAttribute(SydenorAttribute attribute);

        public abstract double GetCurrentValue(SydenorAttribute attribute);

        public void Update(double trainingTime, double clockTime)
        {
            var deltaTime = double.IsNaN(lastUpdateTime) ? 0 : clockTime - lastUpdateTime;
            // The training step has no first-call guard: TrainingTime starts at 0, so a first call
            // with trainingTime 5 gives a step of 5.
            var deltaTrainingTime = trainingTime - TrainingTime;
            lastUpdateTime = clockTime;
            // Both times are stored before UpdateCurrentValues runs, so the subclass already reads
            // the new TrainingTime while it handles the step.
            TrainingTime = trainingTime;
            UpdateCurrentValues(deltaTime, deltaTrainingTime);
        }

        /// <summary>
        /// Caps the speed at the max speed at the distance (looked up on the route when not given);
        /// IsBraking tells it was capped.
        /// </summary>
        protected double TryApplyBraking(double speed, double distance, double maxSpeed = double.NaN)
        {
            if (double.IsNaN(maxSpeed))
                maxSpeed = RouteMaxSpeed?.GetMaxSpeedAtDistance(distance) ?? double.PositiveInfinity;
            // Each call overwrites IsBraking, so it reflects only the latest check. For example,
            // speed 12 against a max of 10 returns 10 and sets it true.
            IsBraking = speed > maxSpeed;
            return IsBraking ? maxSpeed : speed;
        }

        protected abstract void UpdateCurrentValues(double deltaTime, double deltaTrainingTime);
    }
}
