/*
 * Wraps a WeeklyGoalsViewModel as a tile whose address extends the given one with this class's
 * full type name as a component.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.WeeklyGoal.Model;

namespace Sydenor.Backend.WeeklyGoal.Content
{
    public class WeeklyGoalsTileContainer : TileContainer<WeeklyGoalsViewModel>
    {
        public bool UseDetailTileView { get; }

        public WeeklyGoalsTileContainer(IAddressable address,
            WeeklyGoalsViewModel data,
            bool useDetailTileView = false)
            : base(
                address.WithComponent($"{typeof(WeeklyGoalsTileContainer)}"),
                data
            )
        {
            // Defaults to false, so callers get the regular tile view unless they ask for the
            // detail one.
            UseDetailTileView = useDetailTileView;
        }
    }
}
