// Rider and bike weight for the Elite brake; the byte layout is not in the program (stand-in bytes).
namespace Sydenor.Backend.Device.Ble.Elite
{
    public class SystemWeightParams : BaseParams
    {
        public double UserWeight { get; }

        public double BikeWeight { get; }

        public SystemWeightParams(IDeviceEnvironment environment)
        {
            UserWeight = environment.UserWeight;
            BikeWeight = environment.BikeWeight;
        }

        protected override byte[] GenerateBytes() => throw EliteFactory.NotInProgram();
    }
}
