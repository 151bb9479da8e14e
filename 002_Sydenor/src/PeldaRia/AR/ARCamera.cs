namespace PeldaRia.AR
{
    /// <summary>
    /// The camera that draws the AR objects over the video. AR objects sit on layer 9, so this
    /// mask selects them and its complement leaves them out (as the map camera does).
    /// </summary>
    public static class ARCamera
    {
        public const int CullingMask = 1 << 9;
    }
}
