/*
 * Mutable pair of latitude and longitude values stored as doubles.
 */
namespace Sydenor.Backend.Common.Model
{
    public class GpsLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
