/*
 * Tile container for one workout collection, addressed under the parent address by a component
 * built from this type's full name and the collection slug.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.WorkoutCollection.Model;
namespace Sydenor.Backend.Workout.WorkoutCollection.Content.Container
{
    public class WorkoutCollectionTileContainer : TileContainer<WorkoutCollectionTileViewModel>
    {
        public WorkoutCollectionTileContainer(IAddressable parentAddress, WorkoutCollectionTileViewModel workout) : base(parentAddress.WithComponent($"{typeof(WorkoutCollectionTileContainer)}-{workout.Slug}"), workout)
        {
        }
    }
}
