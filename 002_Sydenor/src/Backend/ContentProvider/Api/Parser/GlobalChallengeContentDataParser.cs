/*
 * Turns global challenge content into its typed contract. Stage, special reward and leaderboard
 * entities each map to one class whatever the container. Only the main global challenge entity is
 * split by container into tile, header, buttons or progress, and other containers throw
 * ContentDataContainerTypeNotSupportedException.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// The global challenge and its stages, special reward and leaderboard.
    /// </summary>
    public class GlobalChallengeContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.GlobalChallenge ||
                   entityType == ContentEntityType.GlobalChallengeHighlightStage ||
                   entityType == ContentEntityType.GlobalChallengeChevronStage ||
                   entityType == ContentEntityType.GlobalChallengeSpecialReward ||
                   entityType == ContentEntityType.GlobalChallengeLeaderboard;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // The entity type is checked before the container, so these types never reach the
            // container switch and can't throw for an unsupported container.
            switch (entityType)
            {
                case ContentEntityType.GlobalChallengeHighlightStage:
                // Highlight and chevron stages share one stage tile contract.
                case ContentEntityType.GlobalChallengeChevronStage:
                    return dataJson.Deserialize<GlobalChallengeStageTileViewModelContractData>(options);
                case ContentEntityType.GlobalChallengeSpecialReward:
                    return dataJson.Deserialize<GlobalChallengeSpecialRewardViewModelContractData>(options);
                case ContentEntityType.GlobalChallengeLeaderboard:
                    return dataJson.Deserialize<GlobalChallengeLeaderboardViewModelContractData>(options);
            }

            // Reached by the GlobalChallenge entity, and by any other entity type passed in
            // without a CanParse check.
            return containerType switch
            {
                ContentDataContainerType.Tile => dataJson.Deserialize<GlobalChallengeTileViewModelContractData>(options),
                ContentDataContainerType.Header => dataJson.Deserialize<GlobalChallengeHeaderViewModelContractData>(options),
                ContentDataContainerType.Buttons => dataJson.Deserialize<GlobalChallengeButtonsViewModelContractData>(options),
                ContentDataContainerType.Progress => dataJson.Deserialize<GlobalChallengeProgressViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
