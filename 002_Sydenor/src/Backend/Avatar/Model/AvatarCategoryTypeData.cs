using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// A group of categories, e.g. "avatar" for the rider's body and clothes.
    /// </summary>
    public class AvatarCategoryTypeData
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }
    }
}
