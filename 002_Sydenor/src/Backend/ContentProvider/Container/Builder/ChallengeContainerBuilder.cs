/*
 * Turns challenge contract payloads into containers. CanBuild accepts only the Challenge entity
 * type, and Build switches on the payload's runtime type to wrap it in the matching view model.
 * Headers and buttons go through ContentContainerFactory, which appends a header or action-buttons
 * component to the address unless one is already present. Tiles become a ChallengeTileContainer at
 * the extracted address.
 */
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Challenge;
using Sydenor.Backend.Challenge.Content.Container;
using Sydenor.Backend.Challenge.Models;
using System;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class ChallengeContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType is ContentEntityType.Challenge;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            switch (dataContainer.Data)
            {
                case ChallengeHeaderViewModelContractData challengeHeaderData:
                    return ContentContainerFactory
                        .CreateDetailPageHeader(dataContainer.ExtractAddress(), new ChallengeHeaderViewModel(challengeHeaderData));
                case ChallengeButtonsViewModelContractData challengeButtonsData:
                    return ContentContainerFactory
                        .CreateDetailPageButtons(dataContainer.ExtractAddress(), new ChallengeButtonsViewModel(challengeButtonsData));
                case ChallengeTileViewModelContractData challengeTileData:
                    return new ChallengeTileContainer(dataContainer.ExtractAddress(), new ChallengeTileViewModel(challengeTileData));
                default:
                    // Null or unrecognised payloads end here, and the message names the payload's
                    // full type or "null".
                    throw new ArgumentOutOfRangeException($"Unknown container data: {dataContainer.Data?.GetType().FullName ?? "null"}");
            }
        }
    }
}
