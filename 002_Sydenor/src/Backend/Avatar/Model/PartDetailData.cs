/*
 * Catalog record of one avatar part, mapped from JSON by property name. UserAvatarManager copies
 * most of it into AvatarPartItem and reads Subcategory to tell road frames from time-trial frames.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// Catalog data of one avatar part. Weight (kg) is set for bike parts only.
    /// </summary>
    public class PartDetailData
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("category")] public string Category { get; set; }
        /// <summary>
        /// A null value matches any gender in the purchasable-parts filter and in gender matching.
        /// </summary>
        [JsonPropertyName("gender")] public string Gender { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }
        [JsonPropertyName("previewImageUrl")] public string PreviewImageUrl { get; set; }
        [JsonPropertyName("availableColors")] public AvatarColorsData AvailableColors { get; set; }
        [JsonPropertyName("weight")] public double? Weight { get; set; }
        [JsonPropertyName("subcategory")] public string Subcategory { get; set; }
        [JsonPropertyName("promoImageUrl")] public string PromoImageUrl { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
        [JsonPropertyName("price")] public int? Price { get; set; }
    }
}
