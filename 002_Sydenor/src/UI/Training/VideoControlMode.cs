namespace Sydenor.UI.Training
{
    /// <summary>
    /// Which route video the ride shows: the front camera, the rear camera, or the panorama that
    /// turns with the road.
    /// </summary>
    public enum VideoControlMode
    {
        Front,
        Rear,
        AutoPanorama
    }
}
