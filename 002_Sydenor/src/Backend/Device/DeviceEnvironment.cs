using Caliburn.Micro;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// The physical setting a smart trainer simulates: rider and bike weight (kg), wind speed
    /// (m/s) and rolling resistance.
    /// </summary>
    public interface IDeviceEnvironment
    {
        double UserWeight { get; }
        double BikeWeight { get; }
        double WindSpeed { get; }
        double RollingResistanceCoefficient { get; }
    }

    /// <summary>
    /// The rider's weight is the signed-in user's, else DefaultUserWeight.
    /// </summary>
    public class DeviceEnvironment : IDeviceEnvironment
    {
        public const double DefaultUserWeight = 75;
        public const double DefaultBikeWeight = 10;
        public const double DefaultRollingResistanceCoefficient = 0.004;

        private static DeviceEnvironment instance;

        public static DeviceEnvironment GetInstance() => instance ??= new DeviceEnvironment();

        public double UserWeight
        {
            get
            {
                var weight = IoC.Get<IUserProfileManager>()?.GetUser()?.Weight ?? 0;
                return weight > 0 ? weight : DefaultUserWeight;
            }
        }

        public double BikeWeight => DefaultBikeWeight;

        public double WindSpeed => 0;

        public double RollingResistanceCoefficient => DefaultRollingResistanceCoefficient;
    }
}
