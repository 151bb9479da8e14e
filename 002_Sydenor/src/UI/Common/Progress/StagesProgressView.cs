/*
 * Draws a progress bar with stage markers and a text panel above it that follows the end of the
 * fill. Initialize creates the bar and the panel as children. Markers come from the protected
 * stageImages and stagePositions lists, which are paired by index. Setting Value or calling
 * SetPreferredHeight flags NeedsLayoutChildren. LayoutChildren then places the bar, centers each
 * marker on its fraction of the bar width, and slides the panel to the fill end, letting it
 * overhang either bar edge by at most 12 units.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Progress
{
    public abstract class StagesProgressView : UIRect
    {
        private const string BackgroundGradientPath = "Images/Design3/Common/Progress/background-gradient";

        /// <summary>
        /// Marker views, matched by index with stagePositions.
        /// </summary>
        protected readonly List<UICachedImageView> stageImages = new List<UICachedImageView>();
        /// <summary>
        /// Each entry is a fraction of the bar width: 0 puts the marker at the bar's left edge and
        /// 1 at its right edge; LayoutStages does not clamp these values.
        /// </summary>
        protected readonly List<float> stagePositions = new List<float>();

        private UIProgressBar progressBar;
        private ProgressPanelView progressPanel;

        public float Value
        {
            get
            {
                // Before Initialize has created the bar, reads return 0 and writes are ignored.
                if (progressBar == null)
                    return 0f;
                
                return progressBar.Value;
            }
            set
            {
                if (progressBar == null)
                    return;

                // Out-of-range input is clamped, so 1.3 is stored as 1; the layout flag makes the
                // panel re-center over the new fill end.
                progressBar.Value = Mathf.Clamp01(value);
                NeedsLayoutChildren = true;
            }
        }
        
        public float ProgressCenterY => progressBar == null ? 0f : progressBar.CenterY;
        
        protected override void Initialize()
        {
            base.Initialize();

            progressBar = ProgressBarFactory.Create(transform);
            progressBar.BackgroundColor = Colors.Design3.Background.Inset;
            progressBar.FillView.BackgroundColor = Colors.White;
            progressBar.FillView.BackgroundSprite = Resources.Load<Sprite>(BackgroundGradientPath);
            progressBar.MaskChildren = true;

            progressPanel = UIRect.Create<ProgressPanelView>(transform);
            progressPanel.name = "progressPanel";
        }

        public void ClearStages()
        {
            // Destroys each marker's GameObject and empties both lists together, so they stay
            // paired.
            foreach (var stageImage in stageImages)
            {
                Destroy(stageImage.gameObject);
            }
            stageImages.Clear();
            stagePositions.Clear();
        }

        public void SetProgressText(string progress)
        {
           progressPanel.Set(progress);
        }

        public void HideProgressPanel()
        {
            progressPanel.Hidden = true;
        }

        public void SetPreferredHeight(float progressBarHeight)
        {
            progressBar.Height = progressBarHeight;
            // A radius of half the height fully rounds both ends of the bar.
            progressBar.SetCornerRadius(progressBarHeight / 2f);

            progressPanel.TrimSize();

            // The 12 units are the gap between the panel and the bar; a bar height of 20 and a
            // trimmed panel height of 40 give a total Height of 72.
            Height = progressBarHeight + progressPanel.Height + 12f;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            progressBar.Bottom = Height;
            progressBar.Width = Width;
            LayoutStages();

            progressPanel.Bottom = progressBar.Top - 12f;
            // The panel is centered on the fill end: with Left 0, Width 300 and Value 0.25,
            // CenterX is 75.
            progressPanel.CenterX = progressBar.Left + progressBar.Value * progressBar.Width;

            float progessPanelAdjust = 0f;
            // If the panel overhangs the left edge by more than 12 units, it moves to Left - 12;
            // with bar Left 0 and panel Left -40, it moves to -12 and the adjustment is +28.
            if (progressPanel.Left < progressBar.Left - 12f)
            {
                float newPosition = Mathf.Max(progressPanel.Left, progressBar.Left - 12f);
                progessPanelAdjust = newPosition - progressPanel.Left;
                progressPanel.Left = newPosition;
            }

            // This is the same limit on the right side; here the adjustment is negative, and it
            // overrides any left adjustment if both clamps fire.
            if (progressPanel.Left + progressPanel.Width > progressBar.Left + progressBar.Width + 12f)
            {
                float newPosition = Mathf.Min(progressPanel.Left, progressBar.Left + progressBar.Width + 12f - progressPanel.Width);
                progessPanelAdjust = newPosition - progressPanel.Left;
                progressPanel.Left = newPosition;
            }
            // Passes the shift applied above, 0 when neither clamp fired, so the panel can offset
            // its pointer back toward the fill end.
            progressPanel.SetPointerOffset(progessPanelAdjust);
        }

        private void LayoutStages()
        {
            // If the counts differ, marker placement is skipped entirely rather than indexing past
            // the shorter list.
            if (stagePositions.Count != stageImages.Count)
            {
                return;
            }

            for (int i = 0; i < stageImages.Count; i++)
            {
                stageImages[i].CenterY = progressBar.CenterY;
                stageImages[i].CenterX = progressBar.Left + progressBar.Width * stagePositions[i];
            }
        }
    }
}
