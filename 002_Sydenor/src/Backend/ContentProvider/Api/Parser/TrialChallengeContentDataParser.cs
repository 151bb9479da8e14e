/*
 * Turns the JSON payload of trial challenge content into typed contract data in two steps: the
 * entity type picks a private method, and the container type picks the contract class that
 * System.Text.Json deserializes into with the given options. The challenge itself supports Tile,
 * Header and Buttons containers, while rewards and tasks support only Tile. Results come back as
 * object, so callers must cast to the contract type that matches the pair they asked for.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.TrialChallenge;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class TrialChallengeContentDataParser : IContentDataParser
    {
        /// <summary>
        /// Accepts the same three entity types that Parse handles, so checking this first avoids
        /// the entity-type exception.
        /// </summary>
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.TrialChallenge ||
                   entityType == ContentEntityType.TrialChallengeReward ||
                   entityType == ContentEntityType.TrialChallengeTask;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Any other entity type throws ContentEntityTypeNotSupportedException carrying the
            // type's name.
            return entityType switch
            {
                ContentEntityType.TrialChallenge => ParseTrialChallenge(dataJson, containerType, options),
                ContentEntityType.TrialChallengeReward => ParseTrialChallengeReward(dataJson, containerType, options),
                ContentEntityType.TrialChallengeTask => ParseTrialChallengeTask(dataJson, containerType, options),
                _ => throw new ContentEntityTypeNotSupportedException(entityType.ToString())
            };
        }

        private object ParseTrialChallenge(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // An unsupported container, such as Table for a trial challenge, throws
            // ContentDataContainerTypeNotSupportedException rather than returning null.
            return containerType switch
            {
                ContentDataContainerType.Tile => dataJson.Deserialize<TrialChallengeTileViewModelContractData>(options),
                ContentDataContainerType.Header => dataJson.Deserialize<TrialChallengeHeaderViewModelContractData>(
                    options),
                ContentDataContainerType.Buttons => dataJson.Deserialize<TrialChallengeButtonsViewModelContractData>(
                    options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }

        private object ParseTrialChallengeReward(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Rewards have only a tile form; Header or Buttons throws here.
            return containerType switch
            {
                ContentDataContainerType.Tile => dataJson.Deserialize<TrialChallengeRewardViewModelContractData>(
                    options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }

        private object ParseTrialChallengeTask(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Tasks likewise accept only Tile.
            return containerType switch
            {
                ContentDataContainerType.Tile => dataJson.Deserialize<TrialChallengeTaskTileViewModelContractData>(
                    options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
