using UnityEngine;

namespace PeldaRia.Video.SXPlayer
{
    public class SXPlayerVideoParameters
    {
        public Vector2Int TextureResolution;
        public Vector2Int VideoResolution;
        public int Displacement;        // Optical Flow 값과 화면 어긋남. (1920x1080 해상도 기준 64)
        
        public bool NeedsFlip;
        public bool NeedsRotation180;

        /// <summary>
        /// True only when GetVideoParameters remapped the resolution; for example, a 1264-wide
        /// frame gives 960x540.
        /// </summary>
        public bool HasOpticalFlow => VideoResolution != TextureResolution;
    }
}
