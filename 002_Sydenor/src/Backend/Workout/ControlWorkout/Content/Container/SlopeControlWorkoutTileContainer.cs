using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.ControlWorkout.Content.Container
{
    public class SlopeControlWorkoutTileContainer : TileContainer<AddressRedirectionViewModel>
    {
        public SlopeControlWorkoutTileContainer(IAddressable parentAddress, AddressRedirectionViewModel data) : base(parentAddress.WithComponent("slope-control-workout-tile"), data)
        {
        }
    }
}
