/*
 * Serializable description of one sensor or trainer device. It maps JSON keys to settable
 * properties for identity, capabilities, battery level, device information strings and BLE data.
 * Every member is a plain auto-property, so the class only holds data and performs no checks.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Activity.Model.DataContainer
{
    [System.Serializable]
    public class SensorData
    {
        [JsonPropertyName("id")]
        public string Id
        {
            get; set;
        }

        [JsonPropertyName("name")]
        public string DeviceName
        {
            get; set;
        }

        [JsonPropertyName("attrs")]
        public int[] Attributes
        {
            get; set;
        }

        [JsonPropertyName("protocol")]
        public string Protocol
        {
            get; set;
        }

        [JsonPropertyName("trainer")]
        public bool IsTrainer
        {
            get; set;
        }

        [JsonPropertyName("supportedSourceType")]
        public DeviceSourceType SupportedSourceType
        {
            get; set;
        }

        [JsonPropertyName("supportedCommandType")]
        public CommandType SupportedCommandType
        {
            get; set;
        }

        /// <summary>
        /// Stored as an int exactly as read, with no range enforced.
        /// </summary>
        [JsonPropertyName("battery")]
        public int BatteryLevel
        {
            get; set;
        }

        [JsonPropertyName("manufacturer")]
        public string Manufacturer
        {
            get; set;
        }

        /// <summary>
        /// System.Text.Json writes a byte array as a Base64 string.
        /// </summary>
        [JsonPropertyName("manufacturerData")]
        public byte[] ManufacturerData
        {
            get; set;
        }

        [JsonPropertyName("model")]
        public string ModelNumber
        {
            get; set;
        }

        [JsonPropertyName("serial")]
        public string SerialNumber
        {
            get; set;
        }

        [JsonPropertyName("hwRev")]
        public string HwRevision
        {
            get; set;
        }

        [JsonPropertyName("swRev")]
        public string SwRevision
        {
            get; set;
        }

        [JsonPropertyName("location")]
        public string Location
        {
            get; set;
        }

        [JsonPropertyName("fwRev")]
        public string FwRevision
        {
            get; set;
        }

        [JsonPropertyName("pnpId")]
        public int[] PnpId
        {
            get; set;
        }

        [JsonPropertyName("bleServices")]
        public string[] BleServices
        {
            get; set;
        }

        /// <summary>
        /// Maps each string key to an array of strings. Nothing here ties the keys to the entries
        /// in BleServices.
        /// </summary>
        [JsonPropertyName("bleCharacteristics")]
        public Dictionary<string, string[]> BleCharacteristics
        {
            get; set;
        }
    }
}
