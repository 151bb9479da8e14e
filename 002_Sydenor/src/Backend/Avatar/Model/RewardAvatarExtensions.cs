/*
 * Maps reward contract data to catalog types, copying only the id, title and image, plus the
 * category for parts. ImageUrl becomes PreviewImageUrl for a part and IconUrl for a preset.
 */
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Avatar.Model
{
    public static class RewardAvatarExtensions
    {
        public static PartDetailData ToPartDetailData(this RewardAvatarPartContractData data) =>
            new PartDetailData { Id = data.Id, Category = data.Category, Title = data.Title, PreviewImageUrl = data.ImageUrl };

        public static AvatarPresetData ToAvatarPresetData(this RewardAvatarPresetContractData data) =>
            new AvatarPresetData { Id = data.Id, Title = data.Title, IconUrl = data.ImageUrl };
    }
}
