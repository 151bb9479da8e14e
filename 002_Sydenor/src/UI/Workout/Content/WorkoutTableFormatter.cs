/*
 * Builds labelled formatters for a workout's summary table: weighted average power, minimum and
 * maximum FTP, and intensity factor. Each one is paired with its translation key where a key is
 * set.
 */
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Workout.Content
{
    public class WorkoutTableFormatter
    {
        private readonly WorkoutTableViewModel data;

        public WorkoutTableFormatter(WorkoutTableViewModel data)
        {
            this.data = data;
        }

        /// <summary>
        /// Average power and intensity factor set ShouldShow to true explicitly, while the FTP
        /// values keep the formatters' default.
        /// </summary>
        public ApiBaseFormatter AverageWatts => new Power(data.AverageWatts)
        {
            ShouldShow = true
        }.SetLocalazyKey("WorkoutDetailTableWeightedAveragePowerLabel");
        public ApiBaseFormatter MinFtp => new Ftp((float)data.MinFtp).SetLocalazyKey("WorkoutDetailTableMinFtpLabel");
        public ApiBaseFormatter MaxFtp => new Ftp((float)data.MaxFtp).SetLocalazyKey("WorkoutDetailTableMaxFtpLabel");
        public ApiBaseFormatter If => new If((float)data.IntensityFactor) { ShouldShow = true };
    }
}
