/*
 * Two tile containers for control-workout view models, one for power and one for slope. Unlike the
 * other workout tiles, they take the given address unchanged and append no component, so the
 * caller must pass the full tile address.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.ControlWorkout.Model;

namespace Sydenor.Backend.Workout.ControlWorkout.Content.Container
{
    public class PowerControlWorkoutTileContainer : TileContainer<PowerControlWorkoutViewModel>
    {
        public PowerControlWorkoutTileContainer(IAddressable address, PowerControlWorkoutViewModel data) : base(address, data)
        {
        }
    }

    public class SlopeControlWorkoutTileContainer : TileContainer<SlopeControlWorkoutViewModel>
    {
        public SlopeControlWorkoutTileContainer(IAddressable address, SlopeControlWorkoutViewModel data) : base(address, data)
        {
        }
    }
}
