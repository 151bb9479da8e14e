using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.ControlWorkout.Content.Container
{
    public class PowerControlWorkoutTileContainer : TileContainer<AddressRedirectionViewModel>
    {
        public PowerControlWorkoutTileContainer(IAddressable parentAddress, AddressRedirectionViewModel data) : base(parentAddress.WithComponent("power-control-workout-tile"), data)
        {
        }
    }
}
