/*
 * Immutable view model pairing the live segment results of an activity summary with the live
 * segment connection type; the constructor stores both as given.
 */
using System.Collections.Generic;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.UI.Training.LiveSegment;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryLiveSegmentsViewModel
    {
        public IReadOnlyList<LiveSegmentResult> LiveSegments { get; }
        public LiveSegmentConnectionType ConnectionType { get; }

        public ActivitySummaryLiveSegmentsViewModel(IReadOnlyList<LiveSegmentResult> liveSegments, LiveSegmentConnectionType connectionType)
        {
            LiveSegments = liveSegments;
            ConnectionType = connectionType;
        }
    }
}
