/*
 * Wraps the workout-creator view model as a tile whose address is the parent address plus the
 * fixed component "workout-creator-tile".
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Workout.Content.Container
{
    public class WorkoutCreatorTileContainer : TileContainer<WorkoutCreatorTileViewModel>
    {
        public WorkoutCreatorTileContainer(IAddressable parentAddress, WorkoutCreatorTileViewModel data) : base(parentAddress.WithComponent("workout-creator-tile"), data)
        {
        }
    }
}
