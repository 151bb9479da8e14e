/*
 * Message that carries the data of a live segment that is ready.
 */
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.UI.Training.LiveSegment {
    public class LiveSegmentReadyMessage {
        public LiveSegmentItem SegmentData { get; }

        public LiveSegmentReadyMessage(LiveSegmentItem data) {
            SegmentData = data;
        }
    }
}
