using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FeatureFlagChanged
{
    /// <summary>
    /// Server event data for flag changed
    /// </summary>
    [UsedImplicitly]
    public class FeatureFlagChangedMessageData
    {
        /// <summary>
        /// Flag key that change
        /// </summary>
        [JsonPropertyName("flagKey")]
        public string FlagKey { get; set; }
    }
}
