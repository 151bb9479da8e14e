using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Response listing the body types the user can choose.
    /// </summary>
    public class AllAvatarGendersData
    {
        [JsonPropertyName("genders")] public List<AvatarGenderItem> Genders { get; set; } = new List<AvatarGenderItem>();
    }
}
