using System.Text.Json.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// A body type the user can choose; Code ("male" or "female") is what presets and parts
    /// carry as their gender.
    /// </summary>
    public class AvatarGenderItem
    {
        [JsonPropertyName("id")] public string Id { get; set; }
        [JsonPropertyName("code")] public string Code { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }

        [JsonIgnore] public AvatarBodyType Gender => Code == "female" ? AvatarBodyType.Female : AvatarBodyType.Male;
    }
}
