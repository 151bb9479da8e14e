using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Response listing the avatar part categories.
    /// </summary>
    public class AvatarCategoriesData
    {
        [JsonPropertyName("categories")] public List<AvatarCategoryData> Categories { get; set; } = new List<AvatarCategoryData>();
    }
}
