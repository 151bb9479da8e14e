/*
 * Wraps a training plan header view model in display formatters for plan duration, average weekly
 * workload in hours, and completion coins. Each property builds a new formatter on every read, and
 * the coins formatter is hidden unless the plan awards more than zero coins.
 */
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.Backend.TrainingPlan.Model;

namespace Sydenor.UI.TrainingPlan.Content
{
    public class TrainingPlanHeaderFormatter
    {
        private readonly TrainingPlanHeaderViewModel data;
        
        public TrainingPlanHeaderFormatter(TrainingPlanHeaderViewModel data)
        {
            this.data = data;
        }
        
        public ApiBaseFormatter Duration => new Calendar(data.ExpectedPlanDuration);
        public ApiBaseFormatter Workload => new Workload(data.AverageWorkloadPerWeek.TotalHours);
        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion){ ShouldShow = data.CoinsForCompletion > 0};
    }
}
