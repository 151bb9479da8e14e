/*
 * Builds training-plan containers. Build switches on the runtime type of Data, sends header and
 * button payloads through ContentContainerFactory detail-page helpers, and builds a
 * TrainingPlanTileContainer for tiles. CanBuild accepts only the TrainingPlan entity type, and
 * Build itself does not check it again.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrainingPlan.Content.Container;
using Sydenor.Backend.TrainingPlan.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class TrainingPlanContainerBuilder: IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.TrainingPlan;
        }
        
        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            IDataContentContainer container;
            
            // Exactly three payload types are accepted. Null Data or any other type reaches the
            // default case, whose message carries the runtime type name or "null".
            switch (dataContainer.Data)
            {
                case TrainingPlanHeaderViewModelContractData headerData:
                    container = ContentContainerFactory.CreateDetailPageHeader(
                        dataContainer.ExtractAddress(),
                        new TrainingPlanHeaderViewModel(headerData));
                    break;
                case TrainingPlanButtonsViewModelContractData buttonData:
                    container = ContentContainerFactory.CreateDetailPageButtons(
                        dataContainer.ExtractAddress(),
                        new TrainingPlanButtonsViewModel(buttonData));
                    break;
                // Tiles bypass ContentContainerFactory and are constructed directly with the
                // address and a TrainingPlanTileViewModel.
                case TrainingPlanTileViewModelContractData tileData:
                    container = new TrainingPlanTileContainer(
                        dataContainer.ExtractAddress(),
                        new TrainingPlanTileViewModel(tileData));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
            
            return container;
        }
    }
}
