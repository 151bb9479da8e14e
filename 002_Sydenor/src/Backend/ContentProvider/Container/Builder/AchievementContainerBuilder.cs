/*
 * Maps achievement contract payloads to client containers. CanBuild accepts three achievement
 * entity types. Build inspects the payload's runtime type and wraps it in the matching view model.
 * Tiles and reward tiles become dedicated tile containers at the extracted address, while both
 * header payloads go through ContentContainerFactory, which adds a header component to the
 * address. Payloads of any other type throw.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Achievement;
using Sydenor.Backend.Achievement.Content.Container;
using Sydenor.Backend.Achievement.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class AchievementContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            // Build never rechecks the entity type, so any of these accepted types may carry any
            // of the four payloads handled below.
            return entityType is ContentEntityType.Achievement or ContentEntityType.AchievementReward or ContentEntityType.Achievements;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            // Cases match by the payload's runtime type and the first match wins; a null Data
            // matches no case and reaches default.
            switch (dataContainer.Data)
            {
                case AchievementHeaderViewModelContractData achievementHeaderData:
                    return ContentContainerFactory
                        .CreateDetailPageHeader(dataContainer.ExtractAddress(), new AchievementHeaderViewModel(achievementHeaderData));
                case AchievementTileViewModelContractData achievementTileViewModelContractData:
                    return new AchievementTileContainer(dataContainer.ExtractAddress(), new AchievementTileViewModel(achievementTileViewModelContractData));
                case AchievementRewardTileViewModelContractData achievementRewardTileViewModelContractData:
                    return new AchievementRewardTileContainer(dataContainer.ExtractAddress(), new AchievementRewardTileViewModel(achievementRewardTileViewModelContractData));
                case AchievementsScreenHeaderViewModelContractData achievementsScreenHeaderViewModelContractData:
                    return ContentContainerFactory
                        .CreateDetailPageHeader(dataContainer.ExtractAddress(), new AchievementsScreenHeaderViewModel(achievementsScreenHeaderViewModelContractData));
                default:
                    throw new ArgumentOutOfRangeException($"Unknown container data: {dataContainer.Data?.GetType().FullName ?? "null"}");
            }
        }
    }
}
