using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary> A loaded panorama: its place on the video and its picture. </summary>
    public class ARPanorama
    {
        public ARPanoramaData Data { get; }
        public Texture Texture { get; }
        public float Frame => Data.frame;
        public float VisibilityFramesFront => Data.visibilityFront;
        public float VisibilityFramesRear => Data.visibilityRear;

        public ARPanorama(ARPanoramaData data, Texture texture)
        {
            Data = data;
            Texture = texture;
        }
    }
}
