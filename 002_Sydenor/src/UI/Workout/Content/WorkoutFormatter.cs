/*
 * Wraps a workout tile's view model and builds a new formatter on each access for its approximate
 * duration, TSS and completion coins; the TSS and coin formatters are hidden when their value is
 * zero or less.
 */
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Workout.Content
{
    public class WorkoutFormatter
    {
        private readonly WorkoutTileViewModel data;

        public WorkoutFormatter(WorkoutTileViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter ApproxDuration => new ApproxDuration(data.Duration);
        public ApiBaseFormatter Tss => new Tss(data.Tss) { ShouldShow = data.Tss > 0 };
        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion) { ShouldShow = data.CoinsForCompletion > 0 };
    }
}
