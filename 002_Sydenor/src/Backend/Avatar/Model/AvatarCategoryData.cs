using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// A category of avatar parts, e.g. "frame" or "jersey", in the group of its category type.
    /// </summary>
    public class AvatarCategoryData
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }
        [JsonPropertyName("categoryType")] public string CategoryType { get; set; }
    }
}
