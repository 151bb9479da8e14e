/*
 * Holds the list of route segment results for display, exactly as it was passed to the
 * constructor.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Route.RouteSegments;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryRouteSegmentsViewModel
    {
        public IReadOnlyList<RouteSegmentResult> SegmentsResults { get; }

        public ActivitySummaryRouteSegmentsViewModel(IReadOnlyList<RouteSegmentResult> segmentsResults)
        {
            SegmentsResults = segmentsResults;
        }
    }
}
