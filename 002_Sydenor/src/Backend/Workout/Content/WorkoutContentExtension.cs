/*
 * Turns workout overviews or training plan data into lists of tile containers, all under the same
 * parent address, with an optional show-more entry that gets the same address.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrainingPlan.Content.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
namespace Sydenor.Backend.Workout.Content
{
    public static class WorkoutContentExtension
    {
        public static List<IContentContainer> ToContainerData(this IEnumerable<WorkoutOverview> workouts, IAddressable address, bool addShowMore = false)
        {
            // Each overview becomes a WorkoutViewModel, then a WorkoutTileViewModel, then a
            // container addressed by its workout id, in input order.
            var containers = workouts
                .Select(workout => new WorkoutTileContainer(address, new WorkoutTileViewModel(new WorkoutViewModel(workout))))
                .ToList<IContentContainer>();

            // AddShowMore runs only after all tiles are built; an empty input gives a list holding
            // only what AddShowMore adds, or nothing when the flag is off.
            if (addShowMore)
            {
                containers.AddShowMore(address);
            }

            return containers;
        }

        public static List<IContentContainer> ToContainerData(this IEnumerable<TrainingPlanContractData> plans, IAddressable address, bool addShowMore = false)
        {
            var containers = plans
                .Select(plan => new TrainingPlanTileContainer(address, new TrainingPlanTileViewModel(new TrainingPlanViewModel(plan))))
                .ToList<IContentContainer>();

            if (addShowMore)
            {
                containers.AddShowMore(address);
            }

            return containers;
        }
    }
}
