/*
 * Maps achievement content data to a typed contract object, first by entity type and then by
 * container type. Achievement data can be a tile or a header, Achievements data can only be a
 * header, and AchievementReward data can only be a tile. Any other container type throws
 * ContentDataContainerTypeNotSupportedException, and the deserializer then drops that container
 * with a warning.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Achievement;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class AchievementContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            // Must list exactly the entity types Parse handles, because the parser list sends a
            // type here only when this returns true.
            return entityType == ContentEntityType.Achievement ||
                   entityType == ContentEntityType.Achievements ||
                   entityType == ContentEntityType.AchievementReward;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // The default arm is reached only when Parse is called directly with a type that
            // CanParse rejects.
            return entityType switch
            {
                ContentEntityType.Achievement => ParseAchievement(dataJson, containerType, options),
                ContentEntityType.Achievements => ParseAchievements(dataJson, containerType, options),
                ContentEntityType.AchievementReward => ParseAchievementReward(dataJson, containerType, options),
                _ => throw new ContentEntityTypeNotSupportedException(entityType.ToString())
            };
        }

        private object ParseAchievement(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // For example, Achievement with Header deserializes to
            // AchievementHeaderViewModelContractData, while Achievement with Button throws.
            return containerType switch
            {
                ContentDataContainerType.Tile =>
                    JsonSerializer.Deserialize<AchievementTileViewModelContractData>(dataJson, options),
                ContentDataContainerType.Header =>
                    JsonSerializer.Deserialize<AchievementHeaderViewModelContractData>(dataJson, options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }

        private object ParseAchievements(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Only the header shape is known for Achievements, so a Tile request throws here even
            // though Achievement accepts one.
            return containerType switch
            {
                ContentDataContainerType.Header =>
                    JsonSerializer.Deserialize<AchievementsScreenHeaderViewModelContractData>(dataJson, options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }

        private object ParseAchievementReward(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            return containerType switch
            {
                ContentDataContainerType.Tile =>
                    JsonSerializer.Deserialize<AchievementRewardTileViewModelContractData>(dataJson, options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
