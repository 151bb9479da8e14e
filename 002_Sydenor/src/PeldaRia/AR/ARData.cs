namespace PeldaRia.AR
{
    /// <summary>
    /// The contents of a route's AR file: the camera path of the video and what is shown along it.
    /// </summary>
    public class ARData
    {
        public int Version;
        public ARRouteData Route;
        public ARObjectData[] Objects;
        public ARPanoramaData[] Panoramas;
        /// <summary> Panoramas taken every 20 frames, loaded as the rider passes them. </summary>
        public ARPanoramaData[] Panoramas20;
        public ARInRideMessage[] InRideMessages;
    }

    /// <summary>
    /// The camera path, one entry per video frame; the optional arrays may be missing or shorter.
    /// </summary>
    public class ARRouteData
    {
        public float[][] CameraPositions;
        public float[] TrajectoryCurvatures;
        public float[] Visibilities;
        public float[] LeftSideOffsets;
        public float[] RightSideOffsets;
        public float[] ShadowIntensities;
        public float[][] LightDirections;
        public float[][] MainRiderPositions;
        /// <summary> The scene light, one entry per video frame; may be missing. </summary>
        public ARLightingData[] Lightings;
        public float CameraHeight = 1.5f;
        public float RiderScale = 1;
        public int VideoFrameOffset;
    }

    public class ARObjectData
    {
        public string ArName;
        public float Distance;
        public float Frame = -1;
        public string CustomUrl;
        /// <summary> A piece of route scenery loaded from its own file, placed by frame rather than distance. </summary>
        public bool ChunkSegment;

        public bool IsFrameValid() => Frame >= 0;
        public bool IsChunkSegment() => ChunkSegment;
    }

    /// <summary> Temperature 0 (2700K) to 1 (6000K); the others 0 to 1. </summary>
    public class ARLightingData
    {
        public float Temperature;
        public float Intensity = 1;
        public float ShadowStrength;
        public float Ambient = 1;
    }

    public class ARPanoramaData
    {
        public float frame;
        public float visibilityRear;
        public float visibilityFront;
        public string url;
    }

    public class ARInRideMessage
    {
        public float Frame;
        public float Duration;
        public string Text;
    }
}
