using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Workout
{
    /// <summary>
    /// Attributes of the free workout, for its tile and its detail header.
    /// </summary>
    public class FreeWorkoutFormatter
    {
        private readonly FreeWorkoutViewModel data;

        public FreeWorkoutFormatter(FreeWorkoutViewModel data)
        {
            this.data = data;
        }

        /// <summary>
        /// The coins a free workout earns per minute, the same for every free workout.
        /// </summary>
        public ApiBaseFormatter CoinsPerMinute => new ApiBaseFormatters.CoinsPerMinute(FreeWorkoutViewModel.CoinsPerMinute);
    }
}
