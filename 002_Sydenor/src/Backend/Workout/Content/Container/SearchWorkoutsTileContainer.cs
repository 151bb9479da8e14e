/*
 * Wraps a redirection view model as a tile addressed as the parent plus the fixed component
 * "search-workouts-tile", whatever the data holds.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.Content.Container
{
    public class SearchWorkoutsTileContainer : TileContainer<AddressRedirectionViewModel>
    {
        public SearchWorkoutsTileContainer(IAddressable parentAddress, AddressRedirectionViewModel data) : base(parentAddress.WithComponent("search-workouts-tile"), data)
        {
        }
    }
}
