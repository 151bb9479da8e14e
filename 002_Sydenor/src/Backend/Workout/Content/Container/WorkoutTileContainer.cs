/*
 * Wraps a workout tile view model in a tile container addressed by workout id under an optional
 * parent address, and records whether to show the FTP test promo.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Workout.Content.Container
{
    public class WorkoutTileContainer : TileContainer<WorkoutTileViewModel>
    {
        public bool ShowFtpTestsPromo { get; }

        public WorkoutTileContainer(IAddressable parentAddress, WorkoutTileViewModel workout, bool showFtpTestsPromo = false)
            : base(CreateWorkoutTileAddress(workout, parentAddress), workout)
        {
            // True if either the caller or the tile data asks for the promo.
            ShowFtpTestsPromo = showFtpTestsPromo || workout.ShowFtpTestPromo;
        }

        private static IAddressable CreateWorkoutTileAddress(WorkoutTileViewModel workout, IAddressable parentAddress = null)
        {
            const string containerName = nameof(WorkoutTileContainer);
            // Workout id 17 gives the relative part WorkoutTileContainer-17.
            IAddressable workoutTileAddress = new ContentContainerAddress($"{containerName}-{workout.Id}", null, AddressType.RelativeAddress);

            if (parentAddress != null)
            {
                // Without a parent, the bare relative address is used.
                workoutTileAddress = parentAddress.WithRelativePart(workoutTileAddress);
            }

            return workoutTileAddress;
        }
    }
}
