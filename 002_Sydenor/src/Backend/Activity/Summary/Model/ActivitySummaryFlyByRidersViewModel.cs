/*
 * Wraps an activity's fly-by riders as display rows, sorted with the longest fly-by time first.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryFlyByRidersViewModel
    {
        public List<ActivitySummaryFlyByRiderViewModel> FlyByRiders { get; }

        public ActivitySummaryFlyByRidersViewModel(ITrainingActivity activity, IReadOnlyList<CareerLevelData> levels)
        {
            // Without fly-by data the list is empty rather than null, so HasRiders is false and
            // callers can iterate the list safely.
            if (activity.FlyByRiders == null)
            {
                FlyByRiders = new List<ActivitySummaryFlyByRiderViewModel>();
                return;
            }

            FlyByRiders = activity.FlyByRiders
                .Select(r => new ActivitySummaryFlyByRiderViewModel(r, levels))
                .OrderByDescending(r => r.FlyByTimeInSeconds)
                .ToList();
        }

        public bool HasRiders => FlyByRiders?.Count > 0;
    }
}
