/*
 * Maps Challenge content data to a typed contract object chosen by container type. Tile, Header
 * and Button each have their own class, and any other container type throws
 * ContentDataContainerTypeNotSupportedException.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Challenge;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class ChallengeContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            // Only the plain Challenge type is claimed here; the other challenge kinds have their
            // own parsers in the deserializer's list.
            return entityType == ContentEntityType.Challenge;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            return entityType switch
            {
                ContentEntityType.Challenge => ParseChallenge(dataJson, containerType, options),
                _ => throw new ContentDataContainerTypeNotSupportedException(entityType.ToString())
            };
        }

        private object ParseChallenge(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // The same data element is read as a different class for each container type, so its
            // JSON shape must match the class for that type.
            return containerType switch
            {
                ContentDataContainerType.Tile =>
                    JsonSerializer.Deserialize<ChallengeTileViewModelContractData>(dataJson, options),
                ContentDataContainerType.Header =>
                    JsonSerializer.Deserialize<ChallengeHeaderViewModelContractData>(dataJson, options),
                ContentDataContainerType.Button =>
                    JsonSerializer.Deserialize<ChallengeButtonsViewModelContractData>(dataJson, options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
