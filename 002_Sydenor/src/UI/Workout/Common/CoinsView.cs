/*
 * Points view that shows its amount beside the coin icon, using the default label colour.
 */
namespace Sydenor.UI.Workout.Common
{
    public class CoinsView : PointsViewBase
    {
        private const string SydenorCoinPath = "Images/Workouts/sydenor-coin";

        protected override string GetIconPath() => SydenorCoinPath;
    }
}
