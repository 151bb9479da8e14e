/*
 * Wraps a workout header view model and builds formatters for its duration, TSS and completion
 * coins. Each property creates a new formatter on every access.
 */
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Workout.Content
{
    public class WorkoutHeaderFormatter
    {
        private readonly WorkoutHeaderViewModel data;

        public WorkoutHeaderFormatter(WorkoutHeaderViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter Duration => new Duration(data.Duration);
        /// <summary>
        /// TSS and coins are hidden when they are zero or below; duration sets no such flag.
        /// </summary>
        public ApiBaseFormatter Tss => new Tss(data.Tss) { ShouldShow = data.Tss > 0 };
        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion) { ShouldShow = data.CoinsForCompletion > 0 };
    }
}
