// Stand-in part of the AR overlay renderer (see ARLaneObjectsController): an object placed along
// the route video. It keeps its place on the route and follows the video's frame; it draws nothing.
using PeldaRia.UI.Controller;
using PeldaRia.Video;

namespace PeldaRia.AR
{
    public class ARObject : MonoBehaviourWithLog
    {
        /// <summary> Metres from the camera within which models are shown. </summary>
        public const float MaxDistanceVisibilityModels = 100f;

        public IVideoPlayer VideoPlayer { get; set; }
        public IVideoSync VideoSync { get; set; }
        public ARRoute Route { get; set; }
        /// <summary> Lap distance of the object in metres. </summary>
        public float Distance { get; set; }
        public float Frame => VideoSync?.GetVideoFrameAtDistance(Distance) ?? 0;
        /// <summary> 0 hidden to 1 fully shown. </summary>
        public float VisibilityLevel { get; set; } = 1;
    }
}
