/*
 * Two message types carry live-segment data. LiveSegmentReadyMessage wraps the item of a segment
 * that is ready, and LiveSegmentFinishedMessage wraps the result of a segment that has finished.
 * Each value is set only in the constructor.
 */
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.UI.Training.LiveSegment.Messages
{
    public class LiveSegmentReadyMessage
    {
        public LiveSegmentItem SegmentData { get; }
        
        public LiveSegmentReadyMessage(LiveSegmentItem data)
        {
            SegmentData = data;
        }    
    }
    
    public class LiveSegmentFinishedMessage
    {
        public LiveSegmentResult FinishedSegmentData { get; private set; }
        
        public LiveSegmentFinishedMessage(LiveSegmentResult data)
        {
            FinishedSegmentData = data;
        }    
    }
}
