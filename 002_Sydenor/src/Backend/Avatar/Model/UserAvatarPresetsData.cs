using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Response listing the presets of the current user.
    /// </summary>
    public class UserAvatarPresetsData
    {
        [JsonPropertyName("presets")] public List<AvatarPresetData> Presets { get; set; } = new List<AvatarPresetData>();
    }
}
