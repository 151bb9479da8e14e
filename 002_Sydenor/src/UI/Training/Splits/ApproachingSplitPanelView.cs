/*
 * Shows a panel for an upcoming split: the split's name and total distance, the distance still
 * left to ride, and a slider for progress through the last stretch before it. `Initialize` builds
 * the labels and the slider once. `Set` stores the split distance, and every later `UpdatePanel`
 * call measures the rider against it, so `Set` must come first. Without it, `splitDistance` stays
 * 0. Both update methods only change text and values and flag `NeedsLayoutChildren`.
 * `LayoutChildren` then resizes and places everything.
 */
using Units = Sydenor.Backend.Utils.Units;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class ApproachingSplitPanelView : SplitPanelViewBase
    {
        /// <summary>
        /// Length of the stretch before the split that the progress slider covers, in the same
        /// units as the distances passed to `Set` and `UpdatePanel`.
        /// </summary>
        private const double SplitDisplayDistance = 500;
        
        private UILabel splitDistanceLabel;
        private UILabel splitDistanceUnitsLabel;
        private UILabel distanceToSplitLabel;
        private UILabel distanceToSplitUnitsLabel;
        private UISlider splitProgressSlider;
        private double splitDistance;
        
        protected override void Initialize()
        {
            base.Initialize();

            // Split distance label
            splitDistanceLabel = LabelFactory.Create(transform, "1.29", 28, FontTypeFace.Monospaced);
            splitDistanceLabel.Size = new Vector2(76, 30);
            splitDistanceLabel.Color = Colors.White;
            splitDistanceLabel.Alignment = TextAnchor.MiddleRight;

            // The units of the split.
            splitDistanceUnitsLabel = LabelFactory.Create(splitDistanceLabel.transform, "km", 19, FontTypeFace.Proportional);
            splitDistanceUnitsLabel.Size = new Vector2(35, 25);
            splitDistanceUnitsLabel.Color = Colors.White;
            splitDistanceUnitsLabel.Alignment = TextAnchor.MiddleLeft;

            // The remaining distance to the split.
            distanceToSplitLabel = LabelFactory.Create(transform, "500", 28, FontTypeFace.Monospaced);
            distanceToSplitLabel.Size = new Vector2(80, 30);
            distanceToSplitLabel.Color = Colors.White;
            distanceToSplitLabel.Alignment = TextAnchor.MiddleRight;
            
            // The units of the remaining distance.
            distanceToSplitUnitsLabel = LabelFactory.Create(distanceToSplitLabel.transform, "m", 19, FontTypeFace.Proportional);
            distanceToSplitUnitsLabel.Size = new Vector2(35, 25);
            distanceToSplitUnitsLabel.Color = Colors.White;
            distanceToSplitUnitsLabel.Alignment = TextAnchor.UpperLeft;
            
            // Rider position on the split.
            splitProgressSlider = UIRect.Create<UISlider>(transform);
            splitProgressSlider.Size = new Vector2(Width - 20, 16);
            splitProgressSlider.Background.SetCornerRadius(6);
            splitProgressSlider.Background.BackgroundColor = Colors.White20;
            splitProgressSlider.Fill.SetCornerRadius(6);
            splitProgressSlider.Fill.BackgroundColor = Colors.Blue;
            // The handle is hidden, so the slider shows only the fill bar as a progress indicator.
            splitProgressSlider.Handle.gameObject.SetActive(false);
        }

        public void Set(string splitName, double splitDistance, UnitSystem unitSystem)
        {
            SetSplitPanelTitle(splitName);
            
            this.splitDistance = splitDistance;

            // `FormatDistanceParts` returns the number in index 0 and the unit text in index 1.
            string[] parts = Units.FormatDistanceParts(splitDistance, unitSystem);
            splitDistanceLabel.Text = parts[0];
            splitDistanceUnitsLabel.Text = parts[1];
            
            NeedsLayoutChildren = true;
        }

        public void UpdatePanel(double riderDistance, UnitSystem unitSystem)
        {
            // A negative difference is passed through unchanged once the rider is past the split.
            string[] parts = Units.FormatDistanceParts(splitDistance - riderDistance, unitSystem);
            distanceToSplitLabel.Text = parts[0];
            distanceToSplitUnitsLabel.Text = parts[1];
            // Values outside 0..1 are passed to the slider as computed; they are not clamped here.
            splitProgressSlider.Value = (float) ComputeProgress(riderDistance);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The split-distance label is fitted to its current text and then grown by 2 in each
            // direction before it is placed.
            splitDistanceLabel.TrimSize();
            splitDistanceLabel.Size += new Vector2(2, 2);
            splitDistanceLabel.Layout(0, 0, 0, 0, 10f, 16f, 0, 0);
            splitDistanceUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 2f, 2f, 0f, 0f);
            distanceToSplitLabel.Layout(1, 0, 1, 0, 0, 17, 36, 0);
            distanceToSplitUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 4f, 2f, 0f, 0f);
            splitProgressSlider.Layout(0.5f, 0, 0.5f, 0, 0, 50, 0, 0);
        }

        protected override Color SetBackgroundColor()
        {
            return Colors.Black;
        }

        /// <summary>
        /// Maps the rider's distance onto the display window that ends at the split. Example:
        /// `splitDistance` is 1290, so `start` is 790 and `length` is 500; a rider at 1040 gives
        /// 250 / 500 = 0.5. A split closer than 500 shortens the window so that it starts at 0.
        /// With a split at 300, `start` is 0 and `length` is 300, so a rider at 150 also gives 0.5.
        /// </summary>
        private double ComputeProgress(double riderDistance)
        {
            double start = splitDistance - SplitDisplayDistance;
            double length = SplitDisplayDistance;
            if (start < 0.0)
            {
                length += start;
                start = 0.0;
            }

            double position = riderDistance - start;

            return position / length;
        }
    }
}
