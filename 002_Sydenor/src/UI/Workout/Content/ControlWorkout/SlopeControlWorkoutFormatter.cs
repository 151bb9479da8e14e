/*
 * Provides the same coins-per-minute formatter, also with argument 7, for slope control workouts;
 * its only member is static.
 */
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Workout.Content.ControlWorkout
{
    public abstract class SlopeControlWorkoutFormatter
    {
        public static ApiBaseFormatter CoinsPerMinute => new CoinsPerMinute(7);
    }
}
