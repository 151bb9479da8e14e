using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    /// <summary>
    /// The live ride values sent to the companion app: the main rider's sensor values under their
    /// names, and the riders in the order the caller sorted them.
    /// </summary>
    public class AppTrainingData
    {
        [JsonPropertyName("time")]
        public double Time { get; set; }

        [JsonPropertyName("distance")]
        public double Distance { get; set; }

        [JsonPropertyName("values")]
        public Dictionary<string, double> Values { get; set; } = new();

        [JsonPropertyName("riders")]
        public List<AppTrainingRiderData> Riders { get; set; }
    }

    public class AppTrainingRiderData
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("firebaseUid")]
        public string FirebaseUid { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("distance")]
        public double Distance { get; set; }

        [JsonPropertyName("isMain")]
        public bool IsMain { get; set; }
    }
}
