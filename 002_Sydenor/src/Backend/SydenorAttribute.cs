namespace Sydenor.Backend
{
    /// <summary>
    /// A measured or derived quantity of a ride; the number is the attribute's id in stored and
    /// uploaded data.
    /// </summary>
    public enum SydenorAttribute
    {
        None = 0,
        Power,
        Cadence,
        Speed,
        HeartRate,
        Distance,
        Altitude,
        Slope,
        Latitude,
        Longitude,
        PowerBalance,
        PowerZone,
        HeartRateZone,
        Ftp,
        TargetFtp,
        WKG,
        AveragePower,
        MinimumPower,
        MaximumPower,
        RouteDistance,
        RealityLevel
    }
}
