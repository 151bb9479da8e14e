/*
 * Turns parsed trial challenge data into a UI content container. Build switches on the runtime
 * class of the container's Data, which the content parsers chose from the entity and container
 * type. It wraps that data in the matching view model and creates the container with the extracted
 * address. Headers and buttons go through the ContentContainerFactory detail-page helpers, while
 * tiles, tasks and rewards get their own container classes.
 */
using Sydenor.Backend.TrialChallenge.Content.Container;
using Sydenor.Backend.TrialChallenge.Model;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.TrialChallenge;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class TrialChallengeContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            // Covers three entity types, so task and reward containers are routed here as well as
            // the challenge itself.
            return entityType == ContentEntityType.TrialChallenge ||
                   entityType == ContentEntityType.TrialChallengeTask ||
                   entityType == ContentEntityType.TrialChallengeReward;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            switch (dataContainer.Data)
            {
                case TrialChallengeHeaderViewModelContractData header:
                    return ContentContainerFactory.CreateDetailPageHeader(dataContainer.ExtractAddress(), new TrialChallengeHeaderViewModel(header));
                
                case TrialChallengeButtonsViewModelContractData buttons:
                    return ContentContainerFactory.CreateDetailPageButtons(dataContainer.ExtractAddress(), new TrialChallengeButtonsViewModel(buttons));
                
                case TrialChallengeTileViewModelContractData tile:
                    return new TrialChallengeTileContainer(dataContainer.ExtractAddress(), new TrialChallengeViewModel(tile));

                case TrialChallengeTaskTileViewModelContractData task:
                    return new TrialChallengeTaskTileContainer(dataContainer.ExtractAddress(), new TrialChallengeTaskTileViewModel(task, null));

                case TrialChallengeRewardViewModelContractData reward:
                    return new TrialChallengeRewardTileContainer(dataContainer.ExtractAddress(), new TrialChallengeRewardViewModel(reward));
                
                // Reached when Data is null or of a class not listed, for example data parsed for
                // another entity type.
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
        }
    }
}
