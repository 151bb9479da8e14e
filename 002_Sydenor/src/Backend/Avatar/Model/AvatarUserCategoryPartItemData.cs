/*
 * JSON model of one category part: its id and its compatible parts. CompatibleParts stays an empty
 * list when the JSON omits it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarUserCategoryPartItemData
    {
        [JsonPropertyName("id")] public string Id { get; set; }

        [JsonPropertyName("compatibleParts")]
        public List<CompatiblePartData> CompatibleParts { get; set; } = new List<CompatiblePartData>();
    }
}
