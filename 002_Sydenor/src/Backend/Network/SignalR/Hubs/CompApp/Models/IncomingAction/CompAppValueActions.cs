/*
 * Payload classes that CompAppIncomingDataFactory reads for SetTargetValue, ChangePosition,
 * SelectSnapshots and PacePartnerAdjust, each with camelCase JSON names.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    public class CompAppSetTargetValueAction
    {
        [JsonPropertyName("value")]
        public double Value { get; set; }
    }

    public class CompAppChangePositionData
    {
        [JsonPropertyName("distance")]
        public double Distance { get; set; }
    }

    public class CompAppSelectSnapshots
    {
        /// <summary>
        /// Stays null when the payload has no snapshots field.
        /// </summary>
        [JsonPropertyName("snapshots")]
        public List<string> Snapshots { get; set; }
    }

    public class CompAppPacePartnerAdjustAction
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// A float, unlike the double values of the other actions.
        /// </summary>
        [JsonPropertyName("wkg")]
        public float Wkg { get; set; }
    }
}
