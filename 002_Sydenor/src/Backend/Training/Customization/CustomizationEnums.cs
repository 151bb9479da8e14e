namespace Sydenor.Backend.Training.Customization
{
    /// <summary>
    /// The kind of ride a screen layout is kept for.
    /// </summary>
    public enum RideScreenVariant
    {
        Route,
        Workout,
        Training,
        Tutorial,
        Watch
    }

    /// <summary>
    /// How other riders' power is shown. WattsPerKg and WattsPerKilogram are older names of
    /// PowerPerWeight.
    /// </summary>
    public enum OtherRidersPowerUnit
    {
        PowerPerWeight = 0,
        Ftp,
        WattsPerKg = PowerPerWeight,
        WattsPerKilogram = PowerPerWeight
    }

    public enum TrainingStatsMainIndicatorType
    {
        Power,
        Power3SecAvg,
        PowerPerWeight,
        PowerPerWeight3SecAvg,
        Ftp,
        Ftp3SecAvg,
        HeartRate,
        Cadence,
        Speed,
        Distance,
        Elevation,
        Calories,
        KJ
    }
}
