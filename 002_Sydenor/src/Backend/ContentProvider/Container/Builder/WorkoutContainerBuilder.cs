/*
 * Turns parsed workout data into a UI content container by switching on the runtime class of Data
 * and wrapping it in the matching view model. Header, table, buttons and chart go through the
 * ContentContainerFactory detail-page helpers with the extracted address. The workout tile and the
 * collection tile get their own container classes.
 */
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Workout.WorkoutCollection.Content.Container;
using Sydenor.Backend.Workout.WorkoutCollection.Model;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Workout;
using ArApp.Bff.Model.Content.Response.Workout.Collection;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    /// <summary>
    /// Builds containers for regular and control workouts and workout collection tiles; the workouts share one set of data types.
    /// </summary>
    public class WorkoutContainerBuilder : IContainerBuilder
    {
        /// <summary>
        /// The data classes the parsers produce for these three types must be among the cases in
        /// Build, since Build dispatches on the data class alone and never looks at the entity
        /// type.
        /// </summary>
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Workout ||
                   entityType == ContentEntityType.ControlWorkout ||
                   entityType == ContentEntityType.WorkoutCollection;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            switch (dataContainer.Data)
            {
                case WorkoutHeaderViewModelContractData header:
                    return ContentContainerFactory.CreateDetailPageHeader(dataContainer.ExtractAddress(), new WorkoutHeaderViewModel(header));
                
                case WorkoutTableViewModelContractData table:
                    return ContentContainerFactory.CreateDetailPageDataTable(dataContainer.ExtractAddress(), new WorkoutTableViewModel(table));
                
                case WorkoutButtonsViewModelContractData buttons:
                    return ContentContainerFactory.CreateDetailPageButtons(dataContainer.ExtractAddress(), new WorkoutButtonsViewModel(buttons));
                
                case WorkoutChartViewModelContractData chart:
                    return ContentContainerFactory.CreateDetailPageChart(dataContainer.ExtractAddress(), new WorkoutChartViewModel(chart));
                
                case WorkoutTileViewModelContractData tile:
                    // The tile is always built with false as its third argument; unlike the weekly
                    // goals tile, no flag is read from the data.
                    return new WorkoutTileContainer(dataContainer.ExtractAddress(),new WorkoutTileViewModel(tile), false);

                case WorkoutCollectionTileViewModelContractData collectionTile:
                    return new WorkoutCollectionTileContainer(dataContainer.ExtractAddress(), new WorkoutCollectionTileViewModel(collectionTile));

                // Null Data or any class not listed, such as a type meant for another builder,
                // ends here with an exception.
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
        }
    }
}
