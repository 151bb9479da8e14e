/*
 * Maps each main training stat indicator to the resource path of its icon. Any indicator value
 * without its own case gets the power icon.
 */
using Sydenor.Backend.Training.Customization;

namespace Sydenor.UI.Training.Customization
{
    public static class TrainingIconExtensions
    {
        public static string GetIconPath(this TrainingStatsMainIndicatorType type)
        {
            switch (type)
            {
                case TrainingStatsMainIndicatorType.Speed:
                    return "Images/Design3/Training/icon-speed";
                
                case TrainingStatsMainIndicatorType.HeartRate:
                    return "Images/Design3/Training/icon-heart-rate";
                
                case TrainingStatsMainIndicatorType.Cadence:
                    return "Images/Design3/Training/icon-cadence";
                
                // Calories and KJ both return the same fire icon path.
                case TrainingStatsMainIndicatorType.Calories:
                    return "Images/Design3/Training/icon-fire";
                
                case TrainingStatsMainIndicatorType.KJ:
                    return "Images/Design3/Training/icon-fire";
                
                case TrainingStatsMainIndicatorType.Distance:
                    return "Images/Design3/Training/icon-distance";
                
                case TrainingStatsMainIndicatorType.Elevation:
                    return "Images/Design3/Training/icon-elevation";

                // Power shares this branch with default, so a new enum value shows the power icon
                // until it gets its own case.
                case TrainingStatsMainIndicatorType.Power:
                default:
                    return "Images/Design3/Training/icon-power";
            }
        }
    }
}
