/*
 * Extends the progress bar with a text label reading "current / target unit", placed 8 in from the
 * bar's left and centred vertically. Set passes the fraction to the base bar and then updates the
 * text. The default height is 20.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;

namespace Sydenor.UI.Achievement.Tiles.Widgets {
    using Common.Factories;
    using Common.Views;
    using Common.Styles;
    
    public class AchievementProgressView : ProgressBarView {
        protected override float DefaultHeight { get; } = 20f;

        private UILabel progressLabel;

        protected override void Initialize() {
            base.Initialize();
            progressLabel = LabelFactory.Design3.Create(
                transform,
                "progressLabel",
                LabelStyles.Text14Bold,
                Colors.Design3.Text.Default);
        }

        public void Set(float percent, string currentValue, string targetValue, string unit) {
            Set(percent);
            // For example, this produces "12.5 / 20 km".
            progressLabel.Text = $"{currentValue} / {targetValue} {unit}";
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            TrimHeight();
            // The label is moved to the last sibling on every layout, so it draws above the bar
            // graphics the base class owns.
            progressLabel.SetAsLastSibling();
            progressLabel.TrimSize();
            progressLabel.CenterY = Height / 2;
            progressLabel.Left = 8;
        }
    }
}
