/*
 * Lays out one personal record as a badge image beside a name, an optional period and a value
 * label, in full or compact size. Set fills in the texts, starts loading the badge and calls
 * SetSize. SetSize styles the labels and derives the view's own width and height. LayoutChildren
 * then positions everything from those sizes. IsReady turns true only when the badge image has
 * finished loading.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Snapshots
{
    public class PersonalRecordView : UIView
    {
        /// <summary>
        /// Set only inside the badge's Loaded callback, so it stays false for as long as the badge
        /// has not loaded.
        /// </summary>
        public bool IsReady { get; private set; }
        
        /// <summary>
        /// The inner offset and size describe a region within the native badge size; all three are
        /// multiplied by SizeRatio before use.
        /// </summary>
        private readonly Vector2 badgeNativeSize = new Vector2(240, 292);
        private readonly Vector2 nativeInnerTlc = new Vector2(48, 0);
        private readonly Vector2 nativeInnerSize = new Vector2(144, 240);

        private UICachedRawImageView badgeView;
        private UILabel nameLabel;
        private UILabel periodTimeLabel;
        private UILabel valueLabel;
        private bool compact;

        /// <summary>
        /// At full size the badge becomes 120×146 with an inner region of 72×120; in compact size
        /// these are about 32×39 and 19×32.
        /// </summary>
        private float SizeRatio => compact ? 0.13333f : .5f;
        private float BadgeIndent => compact ? 9 : 28; 
        private Vector2 BadgeSize => badgeNativeSize * SizeRatio;
        private Vector2 BadgeInnerSize => nativeInnerSize * SizeRatio;
        private bool ShowPeriodTimeLabel => !string.IsNullOrEmpty(periodTimeLabel.Text) && !compact;

        protected override void Initialize()
        {
            base.Initialize();

            badgeView = UIRect.Create<UICachedRawImageView>(transform, "badgeView");
            // The image stays clear until the Loaded callback in Set turns it white, so nothing
            // shows before the badge arrives.
            badgeView.RawImage.Color = Colors.Clear;
            badgeView.LoadRawImage = true;
            
            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            
            periodTimeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            periodTimeLabel.name = nameof(periodTimeLabel);
            // A zero height keeps this label from affecting the vertical centering until TrimSize
            // measures it.
            periodTimeLabel.Height = 0;
            periodTimeLabel.FontStyle = FontStyles.UpperCase;
            
            valueLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Height = 0;
        }
        

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            badgeView.Size = BadgeSize;
            // Offsetting by the scaled inner corner (-24 at full size) moves the badge left, so
            // its inner region starts at the view's left edge.
            badgeView.Position = -nativeInnerTlc * SizeRatio;

            // Centers the label stack vertically. The full layout reserves the period height plus
            // an 8-point gap; when the period label is hidden its height stays 0, leaving just the
            // gap that the value label is placed after.
            nameLabel.Top = (Height - nameLabel.Height - valueLabel.Height - (compact ? 0 : periodTimeLabel.Height + 8)) * 0.5f;
            
            if (ShowPeriodTimeLabel)
            {
                periodTimeLabel.Top = nameLabel.Bottom;
                valueLabel.Top = periodTimeLabel.Bottom + (compact ? 0 : 8);
            }
            else
            {
                valueLabel.Top = nameLabel.Bottom + (compact ? 0 : 8);
            }

            // Labels start after the inner width plus the indent: 72 + 28 = 100 at full size,
            // about 19 + 9 = 28 in compact size.
            nameLabel.Left = periodTimeLabel.Left = valueLabel.Left = BadgeInnerSize.x + BadgeIndent;
        }

        public void Set(Backend.PersonalRecords.Model.PersonalRecordItem data, bool compactView, UnitSystem unitSystem)
        {
            compact = compactView;

            // A null root name yields null text rather than an exception.
            nameLabel.Text = data.RootName?.ToUpper();
            periodTimeLabel.Text = PersonalRecordsHelper.FormatPeriodType(data.Period).ToUpper();
            valueLabel.Text = PersonalRecordsHelper.FormatQuantity(data.Value, data.Type, unitSystem);
            badgeView.Loaded = () =>
            {
                badgeView.RawImage.Color = Colors.White;
                IsReady = true;
            };
            badgeView.Url = data.IconUri?.AbsoluteUri;
            
            NeedsLayoutChildren = true;
            SetSize();
        }
        
        private void SetSize()
        {
            nameLabel.FontSize = compact ? 12 : 25;
            nameLabel.FontStyle = compact ? FontStyles.Normal : FontStyles.UpperCase;
            nameLabel.Font = compact ? Fonts.WorkSansBlack : Fonts.WorkSansBold;
            nameLabel.Color = compact ? Colors.White : Colors.Yellow;
            nameLabel.TrimSize();
            
            valueLabel.FontSize = compact ? 12 : 25;
            valueLabel.Font = Fonts.WorkSansBold;
            valueLabel.TrimSize();
            
            periodTimeLabel.Color = compact ? Colors.White : Colors.Yellow;
            if (ShowPeriodTimeLabel)
            {
                periodTimeLabel.Active = true;
                periodTimeLabel.TrimSize();
            }
            else
            {
                periodTimeLabel.Active = false;
            }

            valueLabel.TrimSize();

            Height = BadgeInnerSize.y;
            // The view is exactly as tall as the inner badge region and wide enough for the widest
            // label; compact layout ignores the period label, which it never shows.
            Width = BadgeInnerSize.x + BadgeIndent + Mathf.Max(nameLabel.Width, valueLabel.Width, compact ? 0 : periodTimeLabel.Width);

            NeedsLayoutChildren = true;
        }
    }
}
