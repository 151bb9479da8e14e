/*
 * Holds the category types read from the JSON "categoryTypes" key; an absent key leaves an empty
 * list, not null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Response listing the category types.
    /// </summary>
    public class AvatarCategoryTypesData
    {
        [JsonPropertyName("categoryTypes")] public List<AvatarCategoryTypeData> CategoryTypes { get; set; } = new List<AvatarCategoryTypeData>();
    }
}
