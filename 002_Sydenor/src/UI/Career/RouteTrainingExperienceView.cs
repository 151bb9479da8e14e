/*
 * Shows route training experience as a 44-pixel-high pill pinned to the view's right edge. A
 * coin-sized icon sits at the right inset, the progress ring is centered on that icon, and the
 * experience label sits to their left. A black background is created behind them, and its width is
 * recomputed on every layout from the ring and label widths. For that reason each SetProgress call
 * trims the label and then requests a new layout.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Workout.Career;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Career {
    public class RouteTrainingExperienceView : BaseTrainingExperienceView {
        private const float DefaultHeight = 44;
        private const float HorizontalInset = 8.5f;
        private const float HorizontalSpacer = 10f;
        private const float CoinSize = 28f;
        private const int DefaultProgressBarDiameter = 40;
        private const float DefaultProgressBarThickness = 3;
        
        private UIView backgroundView;

        #region ProgressBar

        protected override Vector2 IconViewSize => new Vector2(CoinSize, CoinSize);
        protected override int ProgressBarDiameter => DefaultProgressBarDiameter;
        protected override float ProgressBarThickness => DefaultProgressBarThickness;
        
        /// <summary>
        /// Zero because the label is sized to its text in SetProgress rather than given a fixed
        /// size.
        /// </summary>
        protected override Vector2 ExperienceLabelSize => Vector2.zero;
        protected override TMP_FontAsset ExperienceLabelFont => Fonts.WorkSansBold;
        protected override int ExperienceLabelFontSize => 19;
        #endregion

        #region View lifecycle

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(0, DefaultHeight);
            
            backgroundView = UIRect.Create<UIView>(transform);
            backgroundView.BackgroundColor = Colors.Black;
            backgroundView.Height = Height;
            backgroundView.SetCornerRadius(float.MaxValue);
            // Moving it to the first sibling makes Unity draw it before, and so beneath, the icon,
            // ring and label.
            backgroundView.SetAsFirstSibling();
        }
        #endregion

        #region Helpers
        public override void SetProgress(int experience, float levelProgress, Color currentLevelColor)
        {
            base.SetProgress(experience, levelProgress, currentLevelColor);
            experienceLabel.TrimSize();
            NeedsLayoutChildren = true;
        }
        #endregion


        #region Layouting

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Example: a 40-pixel ring and a 60-pixel label give 8.5 * 2 + 10 + 40 + 60 = 127
            // pixels of background, right-aligned to the view.
            backgroundView.Width = HorizontalInset * 2 + HorizontalSpacer + progressBarImage.Width + experienceLabel.Width;
            float halfHeight = Height * 0.5f;
            backgroundView.Right = Width;

            iconView.CenterY = halfHeight;
            iconView.Right = Width - HorizontalInset;
            progressBarImage.Center = iconView.Center;
            
            experienceLabel.CenterY = halfHeight;
            experienceLabel.Right = progressBarImage.Left - HorizontalSpacer;
        }
        #endregion
    }
}
