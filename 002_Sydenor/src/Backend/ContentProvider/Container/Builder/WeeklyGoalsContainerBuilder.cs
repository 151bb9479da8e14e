/*
 * Turns parsed weekly goals data into a UI content container by switching on the runtime class of
 * Data. The header and the table become detail-page containers from ContentContainerFactory, and
 * the overview tile becomes a WeeklyGoalsTileContainer.
 */
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.WeeklyGoals;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class WeeklyGoalsContainerBuilder : IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType) => entityType == ContentEntityType.WeeklyGoals;

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            switch (dataContainer.Data)
            {
                case WeeklyGoalsHeaderViewModelContractData header:
                    return ContentContainerFactory.CreateDetailPageHeader(dataContainer.ExtractAddress(), new WeeklyGoalsHeaderViewModel(header));
                
                case WeeklyGoalsTableViewModelContractData table:
                    return ContentContainerFactory.CreateDetailPageDataTable(dataContainer.ExtractAddress(), new WeeklyGoalsTableViewModel(table));

                case WeeklyGoalsOverviewTileViewModelContractData overview:
                    // The tile's UseDetailTileView flag comes from the data itself and is passed
                    // straight to the container.
                    return new WeeklyGoalsTileContainer(dataContainer.ExtractAddress(), new WeeklyGoalsViewModel(overview), overview.UseDetailTileView);

                // Null Data or any other class throws, and the message names the class or null.
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
        }
    }
}
