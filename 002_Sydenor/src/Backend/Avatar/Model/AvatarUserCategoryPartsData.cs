using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Response listing the parts of one category for the current user.
    /// </summary>
    public class AvatarUserCategoryPartsData
    {
        [JsonPropertyName("parts")] public List<AvatarUserCategoryPartItemData> Parts { get; set; } = new List<AvatarUserCategoryPartItemData>();
    }
}
