// Fitness-equipment control values (rider configuration, target power, basic, track and wind resistance). Their byte layout is not in the program, so the bytes are a stand-in that throws.
using System;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Base of the control values sent to fitness equipment; each subclass captures its values in
    /// getter-only properties when constructed, so later changes to the environment or mode
    /// parameters do not alter a built instance.
    /// </summary>
    public abstract class FitnessEquipmentParams : BaseParams
    {
        protected override byte[] GenerateBytes() => throw NotInProgram();

        internal static NotSupportedException NotInProgram() =>
            new("Fitness equipment page layout is not in the program");
    }

    public class UserConfigurationParams : FitnessEquipmentParams
    {
        public double? UserWeight { get; }

        public double? BikeWeight { get; }

        /// <summary>
        /// Copies both weights from the device environment; either stays null when the environment
        /// has none.
        /// </summary>
        public UserConfigurationParams(IDeviceEnvironment environment)
        {
            UserWeight = environment.UserWeight;
            BikeWeight = environment.BikeWeight;
        }

        public UserConfigurationParams(byte[] data) => throw NotInProgram();
    }

    /// <summary>
    /// Holds the target power exactly as passed in.
    /// </summary>
    public class PowerParams(int power) : FitnessEquipmentParams
    {
        public int Power { get; } = power;
    }

    public class BasicResistanceParams(double resistance) : FitnessEquipmentParams
    {
        public double Resistance { get; } = resistance;
    }

    /// <summary>
    /// Combines the slope from the mode parameters with the rolling resistance coefficient from the
    /// environment, both read once here.
    /// </summary>
    public class TrackParams(SimModeParameters parameters, IDeviceEnvironment environment) : FitnessEquipmentParams
    {
        public double Slope { get; } = parameters.Slope;

        public double RollingResistanceCoefficient { get; } = environment.RollingResistanceCoefficient;
    }

    /// <summary>
    /// Takes Cw from the mode parameters' wind resistance coefficient and the wind speed from the
    /// environment.
    /// </summary>
    public class WindParams(SimModeParameters parameters, IDeviceEnvironment environment) : FitnessEquipmentParams
    {
        public double Cw { get; } = parameters.WindResistanceCoefficient;

        public double WindSpeed { get; } = environment.WindSpeed;
    }
}
