/*
 * Builds a RewardTileContainer for the Reward entity type. It accepts only a
 * RewardTileViewModelContractData payload, which it wraps in a RewardTileViewModel.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Common;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Rewards.Content.Container;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class RewardContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Reward;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            switch (dataContainer.Data)
            {
                // Only one payload type is handled. Anything else, including null Data, reaches
                // the default case and throws ArgumentOutOfRangeException naming the runtime type
                // or "null".
                case RewardTileViewModelContractData rewardTileData:
                    var viewModel = new RewardTileViewModel(rewardTileData);
                    return new RewardTileContainer(dataContainer.ExtractAddress(), viewModel);
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
        }
    }
}
