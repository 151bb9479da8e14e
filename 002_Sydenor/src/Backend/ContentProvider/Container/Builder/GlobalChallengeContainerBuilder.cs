/*
 * Maps global-challenge content data to containers. CanBuild accepts five related entity types,
 * but Build never looks at the entity type. It picks one of seven containers by the runtime type
 * of Data, so any of those payloads is accepted under any of the five entity types. Header and
 * button payloads go through ContentContainerFactory detail-page helpers, and the tile, progress,
 * special-reward, leaderboard and stage payloads construct their own container classes.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.GlobalChallenge;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class GlobalChallengeContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            // The check is a plain equality chain. Adding a new global-challenge entity type means
            // adding it here, and also adding a matching case to Build if it brings a new payload
            // type.
            return entityType == ContentEntityType.GlobalChallenge ||
                   entityType == ContentEntityType.GlobalChallengeHighlightStage ||
                   entityType == ContentEntityType.GlobalChallengeChevronStage ||
                   entityType == ContentEntityType.GlobalChallengeSpecialReward ||
                   entityType == ContentEntityType.GlobalChallengeLeaderboard;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            IDataContentContainer container;
            
            // Type patterns do not match null, so a missing payload reaches the default case and
            // reports "null" as the type name.
            switch (dataContainer.Data)
            {
                case GlobalChallengeTileViewModelContractData challengeData:
                    // The partly qualified GlobalChallenge.Content.Container and
                    // GlobalChallenge.Model names are resolved through the enclosing namespaces,
                    // since no using directive imports them.
                    container = new GlobalChallenge.Content.Container.GlobalChallengeTileContainer(
                        dataContainer.ExtractAddress(),
                        new GlobalChallenge.Model.GlobalChallengeViewModel(challengeData));
                    break;
                case GlobalChallengeHeaderViewModelContractData challengeHeaderData:
                    container = ContentContainerFactory.CreateDetailPageHeader(
                        dataContainer.ExtractAddress(),
                        new GlobalChallenge.Model.GlobalChallengeHeaderViewModel(challengeHeaderData));
                    break;
                case GlobalChallengeButtonsViewModelContractData challengeButtonsData:
                    container = ContentContainerFactory.CreateDetailPageButtons(
                        dataContainer.ExtractAddress(),
                        new GlobalChallenge.Model.GlobalChallengeButtonsViewModel(challengeButtonsData));
                    break;
                case GlobalChallengeProgressViewModelContractData gcProgressData:
                    container = new GlobalChallenge.Content.Container.GlobalChallengeProgressContainer(
                        dataContainer.ExtractAddress(),
                        new GlobalChallenge.Model.GlobalChallengeProgressViewModel(gcProgressData));
                    break;
                case GlobalChallengeSpecialRewardViewModelContractData gcSpecialRewardData:
                    container = new GlobalChallenge.Content.Container.GlobalChallengeSpecialRewardContainer(
                        dataContainer.ExtractAddress(),
                        new GlobalChallenge.Model.GlobalChallengeSpecialRewardViewModel(gcSpecialRewardData));
                    break;
                case GlobalChallengeLeaderboardViewModelContractData leaderboardData:
                    container = new GlobalChallenge.Content.Container.GlobalChallengeLeaderboardContainer(
                        dataContainer.ExtractAddress(),
                        new GlobalChallenge.Model.GlobalChallengeLeaderboardViewModel(leaderboardData));
                    break;
                // Whichever of the five entity types a stage payload arrives under, it yields
                // GlobalChallengeStageTileContainer, because the decision rests only on the
                // payload type.
                case GlobalChallengeStageTileViewModelContractData challengeStageData:
                    container = new GlobalChallenge.Content.Container.GlobalChallengeStageTileContainer(
                        dataContainer.ExtractAddress(),
                        new GlobalChallenge.Model.GlobalChallengeStageViewModel(challengeStageData));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
            
            return container;
        }
    }
}
