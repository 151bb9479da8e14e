using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Response of GET /avatars/parts: every part of the catalog.
    /// </summary>
    public class AllAvatarPartsData
    {
        [JsonPropertyName("parts")] public List<PartDetailData> Parts { get; set; } = new List<PartDetailData>();
    }
}
