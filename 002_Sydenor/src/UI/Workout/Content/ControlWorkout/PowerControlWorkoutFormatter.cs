/*
 * Provides a coins-per-minute formatter for power control workouts, building a new one with the
 * argument 7 on each access.
 */
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Workout.Content.ControlWorkout
{
    public static class PowerControlWorkoutFormatter
    {
        public static ApiBaseFormatter CoinsPerMinute => new CoinsPerMinute(7);
    }
}
