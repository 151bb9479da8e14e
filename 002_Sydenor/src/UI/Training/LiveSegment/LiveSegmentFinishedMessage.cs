/*
 * Message that carries the result of a finished live segment to whoever receives it.
 */
namespace Sydenor.UI.Training.LiveSegment {
    public class LiveSegmentFinishedMessage {
        public LiveSegmentResult FinishedSegmentData { get; private set; } 

        public LiveSegmentFinishedMessage(LiveSegmentResult data) {
            FinishedSegmentData = data;
        }
    }
}
