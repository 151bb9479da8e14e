// Stand-in part of the AR overlay renderer (see ARLaneObjectsController): a rider on a lane of the
// road; it keeps the lane and motion values the controller sets and draws nothing.
namespace PeldaRia.AR
{
    public class ARLaneObject : ARObject
    {
        public float Lane { get; set; }
        public float DeltaLane { get; set; }
        /// <summary> Lane offset of the camera, added to Lane for the on-screen lane. </summary>
        public float LaneCamera { get; set; }
        public float LaneVisibility { get; set; } = 1;
        public float Speed { get; set; }
        public float RouteDistance { get; set; }
        public int StartPosition { get; set; }
        public bool IsAtFinish { get; set; }
        public float Curvature { get; set; }
        public float LaneChangingDirection { get; set; }

        public void ResetCollisionDetectionParameters()
        {
            DeltaLane = 0;
            LaneChangingDirection = 0;
        }
    }
}
