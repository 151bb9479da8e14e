using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Response listing the catalog presets.
    /// </summary>
    public class AllAvatarPresetsData
    {
        [JsonPropertyName("presets")] public List<AvatarPresetData> Presets { get; set; } = new List<AvatarPresetData>();
    }
}
