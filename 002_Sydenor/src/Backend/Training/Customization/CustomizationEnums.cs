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

    public enum TrainingStatsIndicatorType
    {
        None = 0,
        Power,
        Power3SecAvg,
        Power10SecAvg,
        PowerAvg,
        PowerMax,
        NormalizedPower,
        PowerPerWeight,
        PowerPerWeightAvg,
        PowerPerWeightMax,
        Ftp,
        Tss,
        HeartRate,
        HeartRateAvg,
        HeartRateMax,
        Cadence,
        CadenceAvg,
        CadenceMax,
        Speed,
        SpeedAvg,
        SpeedMax,
        Distance,
        Climb,
        Grade,
        AdvancedGrade,
        AdvancedGradeFocus,
        Energy,
        BurnedKcal,
        LapTime,
        LapPowerAvg,
        LapHeartRateAvg,
        LapCadenceAvg,
        LapSpeedAvg
    }

    /// <summary>
    /// Watts is an older name of Watt.
    /// </summary>
    public enum DraftingUnit
    {
        Watt = 0,
        Percent,
        Watts = Watt
    }
}
