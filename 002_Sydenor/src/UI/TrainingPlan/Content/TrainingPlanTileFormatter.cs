/*
 * Turns a training plan tile view model into the attribute formatters a tile shows. It covers
 * duration, average weekly workload in hours, an experience entry and completion coins. Every read
 * builds a new formatter.
 */
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.Backend.TrainingPlan.Model;

namespace Sydenor.UI.TrainingPlan.Content
{
    public class TrainingPlanTileFormatter
    {
        private readonly TrainingPlanTileViewModel data;

        public TrainingPlanTileFormatter(TrainingPlanTileViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter Duration => new Calendar(data.ExpectedPlanDuration);
        public ApiBaseFormatter Workload => new Workload(data.AverageWorkloadPerWeek.TotalHours);
        /// <summary>
        /// The experience attribute is always built with 0 and kept hidden, so the tile has an XP
        /// formatter in its set that never appears.
        /// </summary>
        public ApiBaseFormatter Xp => new Experience(0)
        {
            ShouldShow = false
        };
        /// <summary>
        /// Coins show only when the plan awards more than zero, so a plan with 0 coins leaves this
        /// attribute hidden.
        /// </summary>
        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion){ ShouldShow = data.CoinsForCompletion > 0};

    }
}
