/*
 * Holds a list of strings for each metric, under short JSON keys for cadence, speed, resistance,
 * heart rate, power and remote control, plus a speed-to-power flag.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Activity.Model.DataContainer
{
    [System.Serializable]
    public class SourcesData
    {
        [JsonPropertyName("cad")]
        public List<string> Cadence
        {
            get;
            set;
        }
        
        [JsonPropertyName("spd")]
        public List<string> Speed
        {
            get;
            set;
        }
        [JsonPropertyName("res")]
        public List<string> Resistance
        {
            get;
            set;
        }
        [JsonPropertyName("hr")]
        public List<string> HeartRate
        {
            get;
            set;
        }
        
        [JsonPropertyName("pwr")]
        public List<string> Power
        {
            get;
            set;
        }
        
        [JsonPropertyName("rmc")]
        public List<string> RemoteControl
        {
            get; 
            set;
        }
        
        /// <summary>
        /// A plain bool, so it stays false when the key is missing from the JSON.
        /// </summary>
        [JsonPropertyName("spd2pwr")]
        public bool UseSpeedToPowerSensor
        {
            get; 
            set;
        }
    }
}
