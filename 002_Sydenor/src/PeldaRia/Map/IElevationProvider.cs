namespace PeldaRia.Map
{
    /// <summary>Terrain height (m) at a geographic position.</summary>
    public interface IElevationProvider
    {
        double GetElevation(double lat, double lon);
    }
}
