/*
 * Turns the JSON data of long-term challenge content into one contract type, whatever view
 * container asks for it. A caller checks CanParse for the entity type, then Parse deserializes
 * with the caller's serializer options or throws for a container outside the six challenge
 * containers.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.LongTermChallenge;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// The long-term challenge: every one of its containers carries the same challenge data.
    /// </summary>
    public class LongTermChallengeContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.LongTermChallenge;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // All six challenge containers share LongTermChallengeViewModelContractData; generic
            // containers such as Tile are not listed, so they fall to the throwing arm.
            return containerType switch
            {
                ContentDataContainerType.LongTermChallengeTile or ContentDataContainerType.LongTermChallengeHeader or ContentDataContainerType.LongTermChallengeButtons or
                    ContentDataContainerType.LongTermChallengeMap or ContentDataContainerType.LongTermChallengeProgress or ContentDataContainerType.LongTermChallengeUpgrade => dataJson.Deserialize<LongTermChallengeViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
