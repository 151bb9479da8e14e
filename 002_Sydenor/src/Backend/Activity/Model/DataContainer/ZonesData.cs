/*
 * Two public integer lists, heart rate zones and power zones, under the JSON keys hr and pwr.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Activity.Model.DataContainer
{
    [System.Serializable]
    public class ZonesData
    {
        [JsonPropertyName("hr")]
        public List<int> HrZones;

        [JsonPropertyName("pwr")]
        public List<int> PwrZones;
    }
}
