/*
 * Tile container for one training plan, addressed under its parent by a component that joins this
 * type's full name with the plan id, ending in "-42" for plan 42.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.TrainingPlan.Model;

namespace Sydenor.Backend.TrainingPlan.Content.Container
{
    public class TrainingPlanTileContainer : TileContainer<TrainingPlanTileViewModel>
    {
        public TrainingPlanTileContainer(IAddressable parentAddress, TrainingPlanTileViewModel plan) :
            base(parentAddress.WithComponent($"{typeof(TrainingPlanTileContainer)}-{plan.Id}"), plan)
        { }
    }
}
