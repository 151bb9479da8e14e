/*
 * Holds the user's widget choices for one ride screen kind, one settings object per widget, plus a
 * scale factor for the whole screen. Widget properties may be null, and the CreateDefault
 * factories build default settings. Only the main widget's defaults depend on the ride screen
 * variant; the others give the same settings for every variant. Settings without a factory rely on
 * their property defaults, with everything visible.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Training.Customization
{
    /// <summary>
    /// The user's choices for the widgets of one kind of ride screen.
    /// </summary>
    public class RideScreenCustomization
    {
        public MainWidgetCustomization MainWidget { get; set; }
        public NearbyRidersWidgetCustomization NearbyRidersWidget { get; set; }
        public RiderLabelsCustomization RiderLabels { get; set; }
        public PauseButtonWidgetCustomization PauseButtonWidget { get; set; }
        public DraftingWidgetCustomization DraftingWidget { get; set; }
        public ClimbWidgetCustomization ClimbWidget { get; set; }
        public RouteClimbsWidgetCustomization RouteClimbsWidget { get; set; }
        public InRideInstructionsWidgetCustomization InRideInstructionsWidget { get; set; }
        public WorkoutProgressWidgetCustomization WorkoutProgressWidget { get; set; }
        /// <summary>
        /// Starts at 1, so a new customization leaves the ride screen at its normal size.
        /// </summary>
        public float RideScreenScalingMultiplier { get; set; } = 1f;
    }

    public class MainWidgetCustomization
    {
        public TrainingStatsMainIndicatorType MainIndicatorType { get; set; }
        /// <summary>
        /// Lists the secondary indicators; the main indicator is stored apart in MainIndicatorType.
        /// </summary>
        public List<TrainingStatsIndicatorType> SelectedIndicators { get; set; }

        public static MainWidgetCustomization CreateDefault(RideScreenVariant variant) => new MainWidgetCustomization
        {
            MainIndicatorType = GetDefaultMainType(variant),
            SelectedIndicators = GetDefaultIndicators(variant)
        };

        /// <summary>
        /// Workout screens lead with power and every other variant with speed.
        /// </summary>
        public static TrainingStatsMainIndicatorType GetDefaultMainType(RideScreenVariant variant) =>
            variant == RideScreenVariant.Workout ? TrainingStatsMainIndicatorType.Power : TrainingStatsMainIndicatorType.Speed;

        /// <summary>
        /// Workout shows heart rate, cadence and average power; the others show power, heart rate
        /// and cadence. Each call returns a new list, so changing one default does not change
        /// another.
        /// </summary>
        public static List<TrainingStatsIndicatorType> GetDefaultIndicators(RideScreenVariant variant) => variant == RideScreenVariant.Workout
            ? new List<TrainingStatsIndicatorType> { TrainingStatsIndicatorType.HeartRate, TrainingStatsIndicatorType.Cadence, TrainingStatsIndicatorType.PowerAvg }
            : new List<TrainingStatsIndicatorType> { TrainingStatsIndicatorType.Power, TrainingStatsIndicatorType.HeartRate, TrainingStatsIndicatorType.Cadence };
    }

    public class NearbyRidersWidgetCustomization
    {
        /// <summary>
        /// Defaults to power per weight, with the widget shown.
        /// </summary>
        public OtherRidersPowerUnit IndicatorUnit { get; set; } = OtherRidersPowerUnit.PowerPerWeight;
        public bool WidgetVisibility { get; set; } = true;

        /// <summary>
        /// The variant is ignored, so every screen gets the same default.
        /// </summary>
        public static NearbyRidersWidgetCustomization CreateDefault(RideScreenVariant variant) => new NearbyRidersWidgetCustomization();
    }

    public class RiderLabelsCustomization
    {
        public bool Visibility { get; set; } = true;
        /// <summary>
        /// With all three flags true by default, labels, power bars and power values all start
        /// visible.
        /// </summary>
        public bool PowerBarVisibility { get; set; } = true;
        public bool PowerValueVisibility { get; set; } = true;
    }

    public class PauseButtonWidgetCustomization
    {
        public bool PauseButtonVisibility { get; set; } = true;

        /// <summary>
        /// The variant is ignored, and the pause button starts visible.
        /// </summary>
        public static PauseButtonWidgetCustomization CreateDefault(RideScreenVariant variant) => new PauseButtonWidgetCustomization();
    }

    public class DraftingWidgetCustomization
    {
        /// <summary>
        /// Defaults to watts for every variant, since the factory ignores the variant.
        /// </summary>
        public DraftingUnit IndicatorUnit { get; set; } = DraftingUnit.Watt;

        public static DraftingWidgetCustomization CreateDefault(RideScreenVariant variant) => new DraftingWidgetCustomization();
    }

    public class ClimbWidgetCustomization
    {
        public bool LapButtonVisibility { get; set; } = true;
        public bool RouteNameVisibility { get; set; } = true;

        /// <summary>
        /// The variant is ignored, and both the lap button and the route name start visible.
        /// </summary>
        public static ClimbWidgetCustomization CreateDefault(RideScreenVariant variant) => new ClimbWidgetCustomization();
    }

    public class RouteClimbsWidgetCustomization
    {
        /// <summary>
        /// Has no factory, so the default comes from this initializer: visible.
        /// </summary>
        public bool RouteClimbsVisibility { get; set; } = true;
    }

    public class InRideInstructionsWidgetCustomization
    {
        /// <summary>
        /// Has no factory, so the widget starts visible through this initializer.
        /// </summary>
        public bool WidgetVisibility { get; set; } = true;
    }

    public class WorkoutProgressWidgetCustomization
    {
        /// <summary>
        /// Has no factory, so heart rate starts visible through this initializer.
        /// </summary>
        public bool HeartRateVisibility { get; set; } = true;
    }
}
