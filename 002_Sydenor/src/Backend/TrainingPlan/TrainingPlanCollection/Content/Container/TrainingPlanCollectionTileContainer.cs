/*
 * Tile container for a training plan collection. Its address component joins the type's full name
 * and the collection slug, so collections with different slugs get different addresses.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.WorkoutCollection.Model;

namespace Sydenor.Backend.TrainingPlan.TrainingPlanCollection.Content.Container
{
    public class TrainingPlanCollectionTileContainer : TileContainer<WorkoutCollectionTileViewModel>
    {
        public TrainingPlanCollectionTileContainer(IAddressable parentAddress, WorkoutCollectionTileViewModel data) : base(parentAddress.WithComponent($"{typeof(TrainingPlanCollectionTileContainer)}-{data.Slug}"), data)
        {
        }
    }
}
