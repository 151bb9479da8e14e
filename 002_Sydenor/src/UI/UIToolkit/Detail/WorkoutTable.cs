/*
 * Fills four value labels with a workout's average power, minimum and maximum FTP percentages and
 * intensity factor. The root-only constructor finds the labels and registers Set as the
 * container-loaded callback. The other constructor also passes a container straight to
 * InitContainer.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class WorkoutTable : DetailContainerScript
    {
        private readonly Label avgPower;
        private readonly Label minFtp;
        private readonly Label maxFtp;
        private readonly Label intensityFactor;

        /// <summary>
        /// Chains to the root-only constructor, so the labels are found before InitContainer runs.
        /// </summary>
        public WorkoutTable(VisualElement root, DetailPageDataTableContainer<WorkoutTableViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public WorkoutTable(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageDataTableContainer<WorkoutTableViewModel>>(Set);

            avgPower = root.AssertQ("AvgPower").AssertQ<Label>("Value");
            minFtp = root.AssertQ("MinFtp").AssertQ<Label>("Value");
            maxFtp = root.AssertQ("MaxFtp").AssertQ<Label>("Value");
            intensityFactor = root.AssertQ("If").AssertQ<Label>("Value");
        }

        public void Set(DetailPageDataTableContainer<WorkoutTableViewModel> container)
        {
            var table = container.Data;

            avgPower.text = Units.FormatPower(table.AverageWatts, UnitFormat.Style1);
            // The % sign is literal text outside the format, so the value is not multiplied by
            // 100. It is rounded to a whole number, so 87.6 shows as "88 %".
            minFtp.text = $"{table.MinFtp:0} %";
            maxFtp.text = $"{table.MaxFtp:0} %";
            // Always three decimals: 0.8456 gives "0.846" and 1 gives "1.000".
            intensityFactor.text = table.IntensityFactor.ToString("0.000");
        }
    }
}
