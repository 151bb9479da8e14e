/*
 * Converts a content contract into a tile view model by switching on the runtime type of its Data
 * payload. Each of the four supported contract data types maps to one view model constructor, and
 * any other type throws ArgumentOutOfRangeException with a message naming the payload type, entity
 * type and container type.
 */
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Route;
using ArApp.Bff.Model.Content.Response.Workout;
using ArApp.Bff.Model.Content.Response.Workout.Collection;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Workout.WorkoutCollection.Model;

namespace Sydenor.Backend.ContentProvider
{
    public static class ContentDataExtensions
    {
        public static IContentData ToContentData(this ContentContractData contract)
        {
            switch (contract.Data)
            {
                case RouteTileViewModelContractData routeTile:
                    return new RouteTileViewModel(routeTile);
                case WorkoutTileViewModelContractData workoutTile:
                    return new WorkoutTileViewModel(workoutTile);
                case WorkoutCollectionTileViewModelContractData workoutCollectionTile:
                    return new WorkoutCollectionTileViewModel(workoutCollectionTile);
                case RouteCollectionTileViewModelContractData routeCollectionTile:
                    return new RouteCollectionTileViewModel(routeCollectionTile);
                // A contract data type without a case above ends up here.
                default:
                    throw new System.ArgumentOutOfRangeException("The content entity type is not supported! " +
                                                                  $"[Type: {contract.Data.GetType()}, EntityType: {contract.EntityType}], " +
                                                                  $"DataContainerType: {contract.DataContainerType}]");
            }
        }
    }
}
