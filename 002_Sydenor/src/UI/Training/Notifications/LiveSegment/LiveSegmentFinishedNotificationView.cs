/*
 * Shows a Strava-style card when a live segment is finished. Set chooses one of four variants: a
 * limited time display, a best-time message, a PR message, or a time with optional best and PR
 * times on the right. The time-based variants reveal the name label and raise MinHeight.
 * SetPreferredSizes sizes the labels, caps the name height and lays out at once so
 * GetParentPreferredSize can read current edges. LayoutChildren places the icon, the stacked
 * labels and the side times around the main label.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using System;
using UnityEngine;
using Sydenor.Backend.Translation;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentFinishedNotificationView : NotificationContentViewBase
    {
        private const string StravaIconLogoPath = "Images/Strava/icon-strava-logo-notifications";
        // more padding for higher variant
        private const float HigherVariantMinHeight = 97f;

        /// <summary>
        /// Suffixes for the best and PR times. Male riders get KOM, and every other gender value
        /// gets QOM.
        /// </summary>
        private const string TextKom = "KOM";
        private const string TextQom = "QOM";
        private const string TextPr = "PR";

        protected override float MaxTextWidth => 195;

        public UIImage Image { get; private set; }
        public UILabel NameLabel { get; private set; }
        public UILabel MainLabel { get; private set; }
        public UILabel TimeBestLabel { get; private set; }
        public UILabel TimePrLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Consts.Colors.Workouts.Surface;
            // This radius is set again from the real height in each LayoutChildren call.
            SetCornerRadius(this.MinHeight / 2);
            this.MaskChildren = true;

            this.Image = UIRect.Create<UIImage>(this.transform, "Image");
            this.Image.Sprite = Resources.Load<Sprite>(StravaIconLogoPath);

            this.NameLabel = LabelFactory.Create(this.transform, fontSize: 14, font: Consts.Fonts.Workouts.Roboto700);
            this.NameLabel.name = "NameLabel";
            this.NameLabel.Alignment = TextAnchor.MiddleLeft;
            this.NameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            this.NameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            // The name and both side time labels start hidden, and only the variants in Set that
            // use them turn them on.
            this.NameLabel.Hidden = true;

            this.MainLabel = LabelFactory.Create(this.transform, fontSize: 40, font: Consts.Fonts.Workouts.Roboto700);
            this.MainLabel.name = "MainLabel";
            this.MainLabel.Alignment = TextAnchor.MiddleLeft;
            this.MainLabel.Color = Consts.Colors.Strava;

            this.TimeBestLabel = LabelFactory.Create(this.transform, fontSize: 14, font: Consts.Fonts.Workouts.Roboto700);
            this.TimeBestLabel.name = "TimeBestLabel";
            this.TimeBestLabel.Alignment = TextAnchor.MiddleRight;
            this.TimeBestLabel.Hidden = true;

            this.TimePrLabel = LabelFactory.Create(this.transform, fontSize: 14, font: Consts.Fonts.Workouts.Roboto700);
            this.TimePrLabel.name = "TimePrLabel";
            this.TimePrLabel.Alignment = TextAnchor.MiddleRight;
            this.TimePrLabel.Hidden = true;
        }

        public override Vector2 GetParentPreferredSize()
        {
            // Width comes from the right edges of the side times when either is visible, since
            // they sit right of the main label; otherwise from the main or name label. Height
            // counts the name label even when it is hidden, floored at MinHeight.
            float width = 2 * this.Inset;
            if (TimeBestLabel.Hidden && TimePrLabel.Hidden)
            {
                width += Math.Max(MainLabel.Right, this.NameLabel.Right);
            }
            else
            {
                width += Math.Max(TimeBestLabel.Right, TimePrLabel.Right);
            }

            float height = Math.Max(MinHeight, MainLabel.Height + NameLabel.Height + 2 * Inset);
            return new Vector2(width, height);
        }

        public override void Set(INotificationData data)
        {
            if (!(data is LiveSegmentFinishedNotificationData notifData))
            {
                return;
            }

            NameLabel.Text = notifData.Name;
            // The limited variant shows only the time and the name, with no comparison times.
            if (notifData.Limited)
            {
                MainLabel.Text = notifData.Time;
                NameLabel.Hidden = false;
                MinHeight = HigherVariantMinHeight;
            }
            else
            {
                var textGenderDependent = notifData.Gender == Backend.User.UserGender.Male ? TextKom : TextQom;
                if (notifData.OvercomeBest)
                {
                    // The localized template gets KOM or QOM as its first argument, and the longer
                    // message uses font size 20.
                    MainLabel.Text = string.Format(I18n.Other.Get("liveSegmentsOvercomeBestTimeNotification"), textGenderDependent);
                    MainLabel.FontSize = 20;
                }
                else if (notifData.OvercomePr)
                {
                    MainLabel.Text = I18n.Other.Get("liveSegmentsOvercomePrTimeNotification");
                    MainLabel.FontSize = 20;
                }
                else
                {
                    // Plain finish: the time under the name, plus the best time with KOM/QOM and
                    // the PR time when given. For example, a TimeBest of 5:12 for a male rider
                    // shows "5:12 KOM".
                    MainLabel.Text = notifData.Time;
                    NameLabel.Hidden = false;
                    MinHeight = HigherVariantMinHeight;
                    if (notifData.TimeBest != null)
                    {
                        TimeBestLabel.Text = $"{notifData.TimeBest} {textGenderDependent}";
                        TimeBestLabel.Hidden = false;
                    }

                    if (notifData.TimePr != null)
                    {
                        TimePrLabel.Text = $"{notifData.TimePr} {TextPr}";
                        TimePrLabel.Hidden = false;
                    }
                }
            }
        }

        public override void SetPreferredSizes()
        {
            SetPreferredSize(MainLabel);
            SetPreferredSize(TimeBestLabel);
            SetPreferredSize(TimePrLabel);
            if (TimeBestLabel.Hidden && TimePrLabel.Hidden)
            {
                SetPreferredSize(NameLabel);
            }
            else
            {
                // With side times visible, the name may span the main label, the wider side label
                // and one Inset. For example, 120 + 60 + 12 gives 192 when Inset is 12.
                SetPreferredSize(NameLabel, maxTextWidth: MainLabel.Width + Math.Max(TimeBestLabel.Width, TimePrLabel.Width) + Inset);
            }

            // Names are cut to at most 20 units high, and the label's Truncate mode drops lines
            // that do not fit.
            NameLabel.Height = Math.Min(NameLabel.Height, 20);
            // Positions are updated now so the Right edges read by GetParentPreferredSize match
            // the new sizes.
            this.LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The radius follows the current height, so the ends stay round when MinHeight rises
            // to 97.
            SetCornerRadius(this.Height / 2);

            float cx = this.MaxImageSize / 2f + this.Inset;

            var minSizeFraction = Mathf.Min(this.Height / MinHeight, 1.0f);
            this.Image.Size = this.MaxImageSize * minSizeFraction * Vector2.one;

            this.Image.Center = new Vector2(cx * minSizeFraction, this.Height / 2f);

            // The text column starts after the image slot and two insets.
            this.NameLabel.Left = this.MaxImageSize + 2 * this.Inset;
            this.NameLabel.Top = Inset;

            this.MainLabel.Left = this.NameLabel.Left;

            // Without a name, the main label is centered on the image; otherwise it sits directly
            // under the name.
            if (string.IsNullOrEmpty(NameLabel.Text))
            {
                MainLabel.CenterY = Image.CenterY;
            }
            else
            {
                this.MainLabel.Top = this.NameLabel.Bottom;
            }

            this.TimePrLabel.Left = MainLabel.Right + Inset;
            this.TimeBestLabel.Left = MainLabel.Right + Inset;
            if (!this.TimeBestLabel.Hidden && !this.TimePrLabel.Hidden)
            {
                // With both side times, the best time centers at 1/3.5 of the main label height
                // above its bottom and the PR time at 1/3.5 below its top. For a height of 47 that
                // is about 13.4.
                this.TimeBestLabel.CenterY = this.MainLabel.Bottom - this.MainLabel.Height / 3.5f;
                this.TimePrLabel.CenterY = this.MainLabel.Top + this.MainLabel.Height / 3.5f;
            }
            else
            {
                // A single visible side time is centered on the main label, and hidden ones are
                // parked at y 0.
                this.TimeBestLabel.CenterY = this.TimeBestLabel.Hidden ? 0f : this.MainLabel.CenterY;
                this.TimePrLabel.CenterY = this.TimePrLabel.Hidden ? 0f : this.MainLabel.CenterY;
            }
        }
    }
}
