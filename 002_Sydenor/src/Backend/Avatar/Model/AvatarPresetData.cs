/*
 * A preset read from JSON. Parts and ColorableCategories start as empty lists, so when a field is
 * absent from the JSON the list is empty rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// A preset look for one gender: the parts it wears and the categories the user may recolour.
    /// </summary>
    public class AvatarPresetData : IAvatarSetupListData
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("iconUrl")] public string IconUrl { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
        [JsonPropertyName("owned")] public bool Owned { get; set; }
        [JsonPropertyName("price")] public int? Price { get; set; }
        [JsonPropertyName("availableColors")] public AvatarColorsData AvailableColors { get; set; }
        /// <summary>
        /// Compared as an exact string with the code passed to GetDefaultPresetForGender.
        /// </summary>
        [JsonPropertyName("gender")] public string Gender { get; set; }
        [JsonPropertyName("parts")] public List<AvatarPart> Parts { get; set; } = new List<AvatarPart>();
        /// <summary>
        /// When a setup's preset is found, only these categories count as recolourable. Without a
        /// preset, the part's own colour count decides instead.
        /// </summary>
        [JsonPropertyName("colorableCategories")] public List<string> ColorableCategories { get; set; } = new List<string>();
    }
}
