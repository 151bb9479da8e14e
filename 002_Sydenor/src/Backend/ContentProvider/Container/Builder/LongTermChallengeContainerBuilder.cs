/*
 * Builds long-term-challenge containers from a single payload type. Build first checks that Data
 * is a LongTermChallengeViewModelContractData and wraps it once in a LongTermChallengeViewModel.
 * BuildByType then picks one of six containers from DataContainerType. Every container kind
 * therefore shares the same view model type and differs only in the container class or factory
 * helper used.
 */
using System;
using Sydenor.Backend.ContentProvider.Container;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class LongTermChallengeContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.LongTermChallenge;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            // The null-conditional covers a null dataContainer as well as a null Data, and both
            // throw ArgumentNullException with the parameter name "Data".
            if (dataContainer?.Data == null)
                throw new ArgumentNullException(nameof(dataContainer.Data), "The data container contains no data.");

            // The payload is checked before the container type is examined. A wrong payload
            // therefore throws here even when DataContainerType would also be unsupported.
            if (!(dataContainer.Data is LongTermChallengeViewModelContractData challengeData))
                throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));

            var address = dataContainer.ExtractAddress();
            var viewModel = new LongTermChallengeViewModel(challengeData);

            return BuildByType(dataContainer.DataContainerType, address, viewModel);
        }

        private static IContentContainer BuildByType(ContentDataContainerType type, IAddressable address, LongTermChallengeViewModel viewModel)
        {
            IDataContentContainer container;

            // Selection is by DataContainerType rather than payload type. For example, a
            // LongTermChallengeMap container type yields LongTermChallengeMapContainer, while
            // header and buttons go through the ContentContainerFactory helpers with the same view
            // model.
            switch (type)
            {
                case ContentDataContainerType.LongTermChallengeTile:
                    container = new LongTermChallenge.Content.Container.LongTermChallengeTileContainer(address, viewModel);
                    break;

                case ContentDataContainerType.LongTermChallengeHeader:
                    container = ContentContainerFactory.CreateDetailPageHeader(address, viewModel);
                    break;

                case ContentDataContainerType.LongTermChallengeButtons:
                    container = ContentContainerFactory.CreateDetailPageButtons(address, viewModel);
                    break;

                case ContentDataContainerType.LongTermChallengeMap:
                    container = new LongTermChallenge.Content.Container.LongTermChallengeMapContainer(address, viewModel);
                    break;

                case ContentDataContainerType.LongTermChallengeProgress:
                    container = new LongTermChallenge.Content.Container.LongTermChallengeProgressContainer(address, viewModel);
                    break;

                case ContentDataContainerType.LongTermChallengeUpgrade:
                    container = new LongTermChallenge.Content.Container.LongTermChallengeUpgradeContainer(address, viewModel);
                    break;

                default:
                    // This overload carries the offending container type as the actual value, so
                    // the exception shows which type was unsupported.
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Unsupported container type for LongTermChallenge.");
            }

            return container;
        }
    }
}
