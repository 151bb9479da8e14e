/*
 * Describes one avatar part as the garage shows it, mapped to and from JSON by the given property
 * names. When UserAvatarManager builds one from a catalog entry, it copies the catalog fields and
 * adds ownership. IconUrl, IsFavourite, the two ranks and HasPhysicalProperties then keep their
 * default values.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// An avatar part as listed in the garage. Bike parts have physical properties, ranked 0-100
    /// for weight and aero.
    /// </summary>
    public class AvatarPartItem : IAvatarSetupListData
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("category")] public string Category { get; set; }
        [JsonPropertyName("gender")] public string Gender { get; set; }
        [JsonPropertyName("iconUrl")] public string IconUrl { get; set; }
        [JsonPropertyName("previewImageUrl")] public string PreviewImageUrl { get; set; }
        [JsonPropertyName("promoImageUrl")] public string PromoImageUrl { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
        /// <summary>
        /// In UserAvatarManager this comes from the user's owned-parts list, not from the catalog.
        /// </summary>
        [JsonPropertyName("owned")] public bool Owned { get; set; }
        /// <summary>
        /// Null when no price is given, which is distinct from a price of zero.
        /// </summary>
        [JsonPropertyName("price")] public int? Price { get; set; }
        [JsonPropertyName("availableColors")] public AvatarColorsData AvailableColors { get; set; }
        [JsonPropertyName("isFavourite")] public bool IsFavourite { get; set; }
        [JsonPropertyName("subcategory")] public string Subcategory { get; set; }
        [JsonPropertyName("weightRank")] public int WeightRank { get; set; }
        [JsonPropertyName("aeroRank")] public int AeroRank { get; set; }
        [JsonPropertyName("hasPhysicalProperties")] public bool HasPhysicalProperties { get; set; }
    }
}
