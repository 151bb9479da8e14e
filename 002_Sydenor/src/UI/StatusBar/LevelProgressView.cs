/*
 * Shows the player's career level as a badge image that works as a button. When the points to the
 * next level and the progress are both known and there is room, it also shows a "remaining XP"
 * label at the top and a progress bar at the bottom, both to the right of the badge. Set stores
 * these optional values and loads the badge from a URL. LayoutChildren decides whether the label
 * and bar are shown. Until the badge texture has loaded, the image is drawn in the view's
 * background colour.
 */
#nullable enable

using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Responsive;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.StatusBar
{
    public class LevelProgressView : UIButton, ISupportCompactWidth
    {
        /// <summary>
        /// Without both values only the badge is measured. With a label 120 wide the width is 48 +
        /// 16 + 120 = 184.
        /// </summary>
        public float PreferredWidth => remainingPoints == null || levelProgress == null
            ? LevelBadgeSize
            : LevelBadgeSize + Spacing + remainingXpLabel.Width;
        public float CompactWidth => LevelBadgeSize;

        private const float Spacing = 16;
        private const float LevelBadgeSize = 48;

        private const float ProgressBarHeight = 8;

        private UIProgressBar progressBar = null!;
        private UICachedRawImageView currentLevelImage = null!;
        private UILabel remainingXpLabel = null!;

        /// <summary>
        /// These stay null when Set is called without progress data; that keeps the view at badge
        /// size and hides the label and bar.
        /// </summary>
        private int? remainingPoints;
        private float? levelProgress;

        protected override void Awake()
        {
            base.Awake();
            AddComponent<LevelProgressViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            AddComponent<MouseOverPointer>();
            
            // Because the background is clear, an unloaded badge drawn in BackgroundColor is
            // invisible.
            BackgroundColor = Colors.Clear;

            remainingXpLabel = LabelFactory.Design3.Create(transform, "remainingXpLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted, null);
            remainingXpLabel.OverflowMode = TMPro.TextOverflowModes.Overflow;

            progressBar = Create<UIProgressBar>(transform);
            progressBar.name = "progressBar";
            progressBar.Height = ProgressBarHeight;
            progressBar.SetCornerRadius(float.MaxValue);
            progressBar.FillView.SetCornerRadius(float.MaxValue);
            progressBar.BackgroundColor = Colors.Design3.NonContextual.DeepIndigo.Default;
            progressBar.FillView.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
            progressBar.MaskChildren = true;

            currentLevelImage = Create<UICachedRawImageView>(transform);
            currentLevelImage.name = "currentLevelImage";
            currentLevelImage.Size = new Vector2(LevelBadgeSize, LevelBadgeSize);
            // The image's colour is recomputed when loading finishes, turning it white so the
            // texture shows unchanged.
            currentLevelImage.Loaded = () => UpdateCachedRawImageColor(currentLevelImage);

            UpdateCachedRawImageColor(currentLevelImage);
        }

        private void UpdateCachedRawImageColor(UICachedRawImageView image)
        {
            // A white tint shows the loaded texture as it is; before loading, the texture is
            // cleared and the image takes the background colour.
            image.Color = image.IsLoaded ? Color.white : BackgroundColor;
            if (!image.IsLoaded)
            {
                image.Texture = null;
            }
        }

        public void Set(CareerLevelData levelData, int? pointsToNextLevel = null, float? progress = null)
        {
            remainingPoints = pointsToNextLevel;
            levelProgress = progress;

            currentLevelImage.Url = levelData.BadgeData.Url;

            UpdateCachedRawImageColor(currentLevelImage);
            
            // The label and bar are updated only when both values are present; otherwise they keep
            // earlier content but are hidden by LayoutChildren.
            if (remainingPoints != null && levelProgress != null)
            {
                // levelProgress was checked as non-null just above, so the null-forgiving cast
                // cannot see null here.
                progressBar.Value = (float)progress!;
                // The points count is passed into the translated label text.
                remainingXpLabel.Text = I18n.Get("LevelProgressViewRemainingXPLabel", pointsToNextLevel);
                remainingXpLabel.TrimSize();
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            currentLevelImage.Left = 0;
            currentLevelImage.CenterY = Height / 2;

            // The label and bar need both values and more width than the badge alone.
            bool notCompact = remainingPoints.HasValue && levelProgress.HasValue && Width > CompactWidth;
            
            progressBar.Active = notCompact;
            progressBar.Left = currentLevelImage.Right + Spacing;
            progressBar.Bottom = Height - Spacing;
            // The bar takes the label's width from its last trim, so both line up over the same
            // span.
            progressBar.Width = remainingXpLabel.Width;

            remainingXpLabel.Active = notCompact;
            // The label is trimmed again before it is positioned, so its top-left corner sits 16
            // units from the top, above the bar.
            remainingXpLabel.TrimSize();
            remainingXpLabel.Left = progressBar.Left;
            remainingXpLabel.Top = Spacing;
        }
    }
}
