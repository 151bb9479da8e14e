using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Training.Physics;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// The avatar of a user: the preset it started from and the parts it wears, one per category.
    /// </summary>
    public class UserAvatarSetup
    {
        /// <summary>
        /// Categories coloured with the skin colour; every other category is clothing or bike.
        /// </summary>
        public static readonly string[] BodyCategories = { "body", "head" };

        [JsonPropertyName("presetId")] public string PresetId { get; set; }
        [JsonPropertyName("parts")] public List<AvatarPart> Parts { get; set; } = new List<AvatarPart>();

        public UserAvatarSetup DeepCopy() => new UserAvatarSetup
        {
            PresetId = PresetId,
            Parts = Parts?.Select(p => p.DeepCopy()).ToList() ?? new List<AvatarPart>()
        };

        /// <summary>
        /// Sets the skin colour on the body categories and the clothes colour on the "jersey";
        /// a null colour leaves those parts as they are.
        /// </summary>
        public void OverrideColors(string skinColor = null, string clothesColor = null)
        {
            foreach (var part in Parts)
            {
                if (skinColor != null && BodyCategories.Contains(part.Category))
                    part.Color = skinColor;
                else if (clothesColor != null && part.Category == "jersey")
                    part.Color = clothesColor;
            }
        }

        public AvatarGaragePresetData ToAvatarGaragePresetData() => new AvatarGaragePresetData
        {
            Id = PresetId,
            OriginalPresetId = PresetId,
            Parts = Parts.Select(p => p.DeepCopy()).ToList()
        };

        /// <summary>
        /// The synthetic "default_custom_preset" entry that stands for the current look when no
        /// saved custom preset matches it.
        /// </summary>
        public AvatarGaragePresetData ToDefaultAvatarGaragePresetData()
        {
            var preset = ToAvatarGaragePresetData();
            preset.Id = AvatarGaragePresetData.DefaultCustomPresetId;
            return preset;
        }

        /// <summary>
        /// The physics of the bike: its weight is that of the frame and wheels parts, the rest road
        /// bike values; all road bike values when the catalog lacks either weight.
        /// </summary>
        public BikePhysicalModelProperties GetBikePropertiesFromSetup(IAssetInstanceManager assetInstanceManager)
        {
            var road = BikePhysicalModelProperties.DefaultRoad;
            double? weight = 0;
            foreach (var category in new[] { "frame", "wheels" })
            {
                var part = Parts.FirstOrDefault(p => p.Category == category);
                weight += part == null ? null : assetInstanceManager?.GetPartData(category, part.Id)?.Weight;
            }

            return weight is > 0
                ? new BikePhysicalModelProperties(weight.Value, road.RollingResistance, road.DragArea, road.DrivetrainEfficiency)
                : road;
        }
    }
}
