namespace Sydenor.Backend.Route
{
    /// <summary>
    /// How many riders are on a route now.
    /// </summary>
    public class RidersCountResponseData
    {
        public int Count { get; set; }
    }
}
