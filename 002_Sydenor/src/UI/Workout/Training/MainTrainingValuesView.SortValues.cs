using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Device;

namespace Sydenor.UI.Workout.Training
{
    public partial class MainTrainingValuesView
    {
        /// <summary>
        /// The views that are shown, in the given order; attributes without a view are skipped.
        /// </summary>
        private static List<MainValueView> SortValues(Dictionary<UiSydenorAttribute, MainValueView> views, UiSydenorAttribute[] order) =>
            order.Where(views.ContainsKey).Select(attribute => views[attribute]).ToList();
    }
}
