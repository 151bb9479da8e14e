using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// One worn part of an avatar: the part id in its category, and its colour as a hex string.
    /// </summary>
    public class AvatarPart
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("category")] public string Category { get; set; }
        [JsonPropertyName("color")] public string Color { get; set; }

        public AvatarPart DeepCopy() => (AvatarPart)MemberwiseClone();
    }
}
