using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// A part that can be worn with the listed part.
    /// </summary>
    public class CompatiblePartData
    {
        [JsonPropertyName("id")] public string Id { get; set; }
    }
}
