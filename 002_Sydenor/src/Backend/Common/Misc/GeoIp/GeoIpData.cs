/*
 * Receives a geo-IP lookup result; the attributes tie each property to its camelCase JSON key, so
 * renaming a C# property leaves deserialization unchanged.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Common.Misc.GeoIp
{
  public class GeoIpData
  {
    [JsonPropertyName("countryCode")]
    public string CountryCode { get; set; }
    
    [JsonPropertyName("latitude")]
    public double Latitude { get; set; }
    
    [JsonPropertyName("longitude")]
    public double Longitude { get; set; }
  }
}
