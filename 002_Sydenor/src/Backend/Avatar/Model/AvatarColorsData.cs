using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// The colours an item can take, as hex strings.
    /// </summary>
    public class AvatarColorsData
    {
        [JsonPropertyName("colors")] public List<string> Colors { get; set; } = new List<string>();

        /// <summary>
        /// The colours are the key points of a gradient to pick along, rather than separate choices.
        /// </summary>
        [JsonPropertyName("isGradient")] public bool IsGradient { get; set; }
    }
}
