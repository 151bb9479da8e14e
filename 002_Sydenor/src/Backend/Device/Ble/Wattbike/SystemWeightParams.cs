using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Wattbike;

public class SystemWeightParams : BaseParams
{
    /// <summary>
    /// This amount is subtracted from the combined weight. It is the bike weight, in kilograms,
    /// that the device itself accounts for.
    /// </summary>
    private const float DefaultWattbikeBikeWeight = 7; //kg the default wattbike weight
    public double TotalWeight { get; }

    // This params represents a byte array that is used to send the user weight for a device inside a bytebuffer.
    public SystemWeightParams(IDeviceEnvironment environment) : this(environment.UserWeight, environment.BikeWeight)
    {
    }

    public SystemWeightParams(double userWeight, double bikeWeight)
    {
        // For example, a user of 70 kg with a bike of 10 kg gives 70 + 10 − 7 = 73.
        TotalWeight = userWeight + bikeWeight - DefaultWattbikeBikeWeight;
    }

    public override int GetHashCode()
    {
        return TotalWeight.GetHashCode();
    }

    protected override byte[] GenerateBytes()
    {
        using var stream = new MemoryStreamWriter();
        // The weight is sent as a 4-byte float, so some double precision is lost.
        stream.Write((float)TotalWeight);
        return stream.GetBytes();
    }
}
