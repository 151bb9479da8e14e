using System;

namespace Sydenor.Backend.Training.Physics
{
    /// <summary>
    /// Forces (N) that hold a rider back at a speed and slope.
    /// </summary>
    public struct OpposingForce
    {
        public double Gravity;
        public double Rolling;
        public double Air;
        public double Total => Gravity + Rolling + Air;
    }

    /// <summary>
    /// Point-mass model of rider and bike: power drives, gravity, rolling and air resistance
    /// oppose. Slopes are fractions (0.05 = 5 %), speeds m/s, power W, times s. The drafting
    /// factor is the share of air resistance saved (0 = none, 1 = all).
    /// </summary>
    public class RiderPhysics
    {
        public const double Gravity = 9.81;
        public const double AirDensity = 1.225;

        // Slopes steeper than this (either way) are flattened by half of the excess.
        private const double FlatSlopeLimit = 0.1;

        // Below this speed power is applied as if riding at it, so a standing rider can start.
        private const double MinDriveSpeed = 1.0;

        public RiderPhysics(double riderWeight, BikePhysicalModelProperties bike)
        {
            RiderWeight = riderWeight;
            Bike = bike ?? BikePhysicalModelProperties.DefaultRoad;
        }

        public double RiderWeight { get; }
        public BikePhysicalModelProperties Bike { get; }
        public double TotalMass => RiderWeight + Bike.Weight;

        public static double FlattenSlope(double slope)
        {
            if (Math.Abs(slope) <= FlatSlopeLimit) return slope;
            return Math.Sign(slope) * (FlatSlopeLimit + (Math.Abs(slope) - FlatSlopeLimit) / 2);
        }

        /// <summary>
        /// Air resistance coefficient (kg/m): air force = Cw × speed².
        /// </summary>
        public double GetCw(double slope, double draftingFactor)
        {
            return 0.5 * AirDensity * Bike.DragArea * (1 - draftingFactor);
        }

        public OpposingForce GetOpposingForce(double speed, double slope, double draftingFactor = 0)
        {
            var angle = Math.Atan(slope);
            return new OpposingForce
            {
                Gravity = TotalMass * Gravity * Math.Sin(angle),
                Rolling = TotalMass * Gravity * Bike.RollingResistance * Math.Cos(angle),
                Air = GetCw(slope, draftingFactor) * speed * speed
            };
        }

        /// <summary>
        /// Speed after deltaTime of riding with power from the given speed; never below 0.
        /// </summary>
        public double CalculateSpeed(double speed, double power, double slope, double draftingFactor, double deltaTime)
        {
            if (deltaTime <= 0) return speed;
            var drive = power * Bike.DrivetrainEfficiency / Math.Max(speed, MinDriveSpeed);
            var acceleration = (drive - GetOpposingForce(speed, slope, draftingFactor).Total) / TotalMass;
            return Math.Max(0, speed + acceleration * deltaTime);
        }

        /// <summary>
        /// Speed of a remote rider between network updates: riders of the network are not drafted.
        /// </summary>
        public double CalculateSpeedNetRider(double speed, double power, double slope, double deltaTime)
        {
            return CalculateSpeed(speed, power, slope, 0, deltaTime);
        }
    }
}
