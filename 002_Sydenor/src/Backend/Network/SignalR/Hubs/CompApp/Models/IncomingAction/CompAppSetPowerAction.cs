/*
 * Incoming action payload with a single float read from the JSON field "value".
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    public class CompAppSetPowerAction
    {
        [JsonPropertyName("value")]
        public float Value { get; set; }
    }
}
