/*
 * Progress bar with a label drawn over it at the left, showing "current / target unit", for
 * example "3 / 10 km". Set passes the fraction to the base bar and builds the label text. Layout
 * trims the bar to its default height of 20 and centers the label vertically, 8 units from the
 * left.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;

namespace Sydenor.UI.UserProfile.Career.Achievement.Tiles.Widgets
{
    public class AchievementProgressView : ProgressBarView
    {
        protected override float DefaultHeight { get; } = 20f;
        
        UILabel progressLabel;

        protected override void Initialize()
        {
            base.Initialize();

            progressLabel = LabelFactory.Design3.Create(transform, "progressLabel", LabelStyles.Text14Bold, Colors.Design3.Text.Default);
        }

        public void Set(float percent, string currentValue, string targetValue, string unit)
        {
            Set(percent);

            // An empty unit still leaves a trailing space after the target value.
            progressLabel.Text = currentValue + " / " + targetValue + " " + unit;

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TrimHeight();

            // Making the label the last sibling draws it above the bar's fill in Unity UI.
            progressLabel.SetAsLastSibling();
            progressLabel.TrimSize();
            progressLabel.CenterY = Height / 2;
            progressLabel.Left = 8;
        }
    }
}
