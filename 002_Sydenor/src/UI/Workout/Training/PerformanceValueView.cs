/*
 * A one-row strip for one metric, laid out left to right: a bordered icon box, then a white block
 * showing the average and a black block showing the maximum, each with a caption and a
 * right-aligned value. Initialize builds the children and precomputes the width of the parts that
 * do not change. UpdateValue resizes a value label only when its text changes. TrimSize adds the
 * fixed and variable widths, and LayoutChildren places the blocks with the same arithmetic, so the
 * two totals agree.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Device;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using Backend = Sydenor.Backend;

namespace Sydenor.UI.Workout.Training
{
    public class PerformanceValueView : UIView
    {
        private const float HorizontalPadding = 12;
        private const float HorizontalSpacing = 3;
        private const float DefaultHeight = 36;
        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";
        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";

        private UIView avgBackground;
        private UILabel avgLabel;
        private UILabel avgValueLabel;
        private float fixedWidthBase;
        private UIView iconBackground;
        private UIImage iconImage;
        private UIView maxBackground;
        private UILabel maxLabel;
        private UILabel maxValueLabel;

        #region Override methods
        protected override void Initialize()
        {
            base.Initialize();
            iconBackground = UIRect.Create<UIView>(transform);
            iconBackground.BorderColor = Colors.Workouts.White;
            iconBackground.BorderWidth = 1;
            iconBackground.Size = new Vector2(40, DefaultHeight);
            
            iconImage = UIRect.Create<UIImage>(iconBackground.transform, "iconImage");
            iconImage.Size = new Vector2(16, 16);
            iconImage.PreserveAspect = true;
            
            avgBackground = UIRect.Create<UIView>(transform);
            avgBackground.BackgroundColor = Colors.Workouts.White;
            // The caption is the translated "avg" upper-cased with a colon. It is trimmed once
            // because its text never changes.
            avgLabel = LabelFactory.Create(avgBackground.transform, I18n.Workout.Get("avg", true).ToUpper() + ":", 16, Fonts.Workouts.Roboto500);
            avgLabel.TrimSize();
            avgLabel.Color = Colors.Workouts.Black;
            avgLabel.Alignment = TextAnchor.LowerCenter;
            avgLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            avgValueLabel = LabelFactory.Create(avgBackground.transform, 20, Fonts.Workouts.Roboto900);
            avgValueLabel.Color = Colors.Workouts.Black;
            avgValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            maxBackground = UIRect.Create<UIView>(transform);
            maxBackground.BackgroundColor = Colors.Workouts.Black;
            maxLabel = LabelFactory.Create(maxBackground.transform, I18n.Workout.Get("max", true).ToUpper() + ":", 16, Fonts.Workouts.Roboto500);
            maxLabel.TrimSize();
            maxLabel.Color = Colors.Workouts.White;
            maxLabel.Alignment = TextAnchor.LowerCenter;
            maxLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            maxValueLabel = LabelFactory.Create(maxBackground.transform, 20, Fonts.Workouts.Roboto900);
            maxValueLabel.Color = Colors.Workouts.White;
            maxValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            // Width that does not depend on values: both captions, two spacings and 24 of padding
            // per block. For example, captions of 40 and 44 give 40 + 44 + 6 + 48 = 138.
            fixedWidthBase = avgLabel.Width + maxLabel.Width + 2 * HorizontalSpacing + 2 * 24;
            Height = DefaultHeight;

        }
        #endregion

        /// <summary>
        /// Only power, heart rate and cadence set an icon. Other attributes leave the sprite as it
        /// is.
        /// </summary>
        public void SetAttribute(Backend.SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case Backend.SydenorAttribute.Power: iconImage.Sprite = Resources.Load<Sprite>(PowerIconPath); break;
                case Backend.SydenorAttribute.HeartRate: iconImage.Sprite = Resources.Load<Sprite>(HeartRateIconPath); break;
                case Backend.SydenorAttribute.Cadence: iconImage.Sprite = Resources.Load<Sprite>(CadenceIconPath); break;
            }
        }

        public void UpdateValue(string avg, string max)
        {
            // Resizes and schedules a layout only when the text actually changes, so a repeated
            // value causes no relayout.
            if (!avgValueLabel.Text.Equals(avg))
            {
                avgValueLabel.Text = avg;
                avgValueLabel.TrimSize();
                NeedsLayoutChildren = true;
            }
            if (!maxValueLabel.Text.Equals(max))
            {
                maxValueLabel.Text = max;
                maxValueLabel.TrimSize();
                NeedsLayoutChildren = true;
            }
        }

        public void TrimSize()
        {
            // Continuing the example: 138 + 40 icon + 30 and 36 value widths = 244. This matches
            // LayoutChildren's blocks of 40, 97 and 107.
            Width = fixedWidthBase + iconBackground.Width + avgValueLabel.Width + maxValueLabel.Width;
            Height = DefaultHeight;
        }

        #region Override methods
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            iconBackground.Position = Vector2.zero;
            iconImage.Center = iconBackground.Size * 0.5f;
            
            // Block width = value + caption + 3 spacing + 24. The 24 is the 12 padding on each
            // side used just below.
            avgBackground.Size = new Vector2(avgValueLabel.Width + avgLabel.Width + HorizontalSpacing + 24, DefaultHeight);
            avgBackground.Position = iconBackground.Position + new Vector2(iconBackground.Width, 0);
            avgValueLabel.CenterY = avgBackground.Height * .5f;
            // The caption's bottom sits a sixteenth of its font size above the value's bottom,
            // which is 1 unit at size 16.
            avgLabel.Bottom = avgValueLabel.Bottom - avgLabel.FontSize * 0.0625f;
            avgValueLabel.Right = avgBackground.Width - HorizontalPadding;
            avgLabel.Left = HorizontalPadding;

            maxBackground.Size = new Vector2(maxValueLabel.Width + maxLabel.Width + HorizontalSpacing + 24, DefaultHeight);
            // The max block starts where the avg block ends.
            maxBackground.Position = avgBackground.Position + new Vector2(avgBackground.Width, 0);
            maxValueLabel.CenterY = maxBackground.Height * .5f;
            maxLabel.Bottom = maxValueLabel.Bottom - maxLabel.FontSize * 0.0625f;
            maxValueLabel.Right = maxBackground.Width - HorizontalPadding;
            maxLabel.Left = HorizontalPadding;
        }
        #endregion
    }
}
