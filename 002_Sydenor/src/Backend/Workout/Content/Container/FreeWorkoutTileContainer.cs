/*
 * Wraps a free-workout view model as a tile whose address is the parent address extended with the
 * model's ContentId.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Workout.Content.Container
{
    public class FreeWorkoutTileContainer : TileContainer<FreeWorkoutViewModel>
    {
        public FreeWorkoutTileContainer(IAddressable parentAddress, FreeWorkoutViewModel data) : base(parentAddress.WithComponent(data.ContentId), data)
        {
        }
    }
}
