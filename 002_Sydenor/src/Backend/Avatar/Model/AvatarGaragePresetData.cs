using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// A custom preset the user made in the garage, with the id of the preset it was made from.
    /// </summary>
    public class AvatarGaragePresetData
    {
        public const string DefaultCustomPresetId = "default_custom_preset";

        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("originalPresetId")] public string OriginalPresetId { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }
        [JsonPropertyName("gender")] public string Gender { get; set; }
        [JsonPropertyName("parts")] public List<AvatarPart> Parts { get; set; } = new List<AvatarPart>();

        public AvatarGaragePresetData DeepCopy()
        {
            var copy = (AvatarGaragePresetData)MemberwiseClone();
            copy.Parts = Parts?.Select(p => p.DeepCopy()).ToList() ?? new List<AvatarPart>();
            return copy;
        }

        /// <summary>
        /// Adds copies of the given parts whose category the preset has no part for.
        /// </summary>
        public void AddMissingParts(IEnumerable<AvatarPart> parts)
        {
            foreach (var part in parts ?? Enumerable.Empty<AvatarPart>())
                if (Parts.All(p => p.Category != part.Category))
                    Parts.Add(part.DeepCopy());
        }

        /// <summary>
        /// Puts the part in place of the preset's part of the same category.
        /// </summary>
        public void ReplacePart(AvatarPart part)
        {
            Parts.RemoveAll(p => p.Category == part.Category);
            Parts.Add(part);
        }
    }
}
