/*
 * Timing record of one pass over a segment; a pass counts as completed only once its finish time
 * is above zero.
 */
namespace Sydenor.UI.Training.LiveSegment {
    public class LiveSegmentPass {
        public long SegmentId { get; set; }
        public double StartTrainingTime { get; set; }
        public double FinishTrainingTime { get; set; }
        public bool IsInvalid { get; set; }

        public bool IsCompleted => FinishTrainingTime > 0;

    }
}
