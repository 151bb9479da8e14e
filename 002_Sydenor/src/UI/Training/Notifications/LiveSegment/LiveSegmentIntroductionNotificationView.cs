/*
 * Shows a Strava-style card when a live segment is approaching: a logo on the left, a caption
 * above the segment name, and length and ascent icons with labels in a column on the right. Set
 * fills the labels, taking the caption from localization. SetPreferredSizes sizes the labels, caps
 * the name height and lays out at once, so GetParentPreferredSize can read the right edges of the
 * length and ascent labels.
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
    public class LiveSegmentIntroductionNotificationView : NotificationContentViewBase
    {
        private const string LengthIconPath = "Images/Strava/icon-strava-length";
        private const string AscentIconPath = "Images/Strava/icon-strava-ascent";
        private const string StravaIconLogoPath = "Images/Strava/icon-strava-logo-notifications";

        public UIImage StravaIcon { get; private set; }
        public UILabel NameLabel { get; private set; }
        public UILabel ApproachingLabel { get; private set; }
        public UIImage LengthIcon { get; private set; }
        public UILabel LengthLabel { get; private set; }
        public UIImage AscentIcon { get; private set; }
        public UILabel AscentLabel { get; private set; }

        public override float MaxWidth => 500;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Consts.Colors.Workouts.Surface;
            // The radius is set once from MinHeight, and LayoutChildren does not change it.
            SetCornerRadius(MinHeight / 2);
            MaskChildren = true;

            this.StravaIcon = UIRect.Create<UIImage>(transform, "StravaIcon");
            this.StravaIcon.Sprite = Resources.Load<Sprite>(StravaIconLogoPath);

            this.NameLabel = LabelFactory.Create(transform, 28, Consts.Fonts.Workouts.Roboto700);
            this.NameLabel.name = "NameLabel";
            this.NameLabel.Alignment = TextAnchor.MiddleLeft;
            this.NameLabel.Color = Consts.Colors.Strava;
            // Long names wrap and are cut, and SetPreferredSizes limits the name height to 33.
            this.NameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            this.NameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            this.ApproachingLabel = LabelFactory.Create(transform, 14, Consts.Fonts.Workouts.Roboto700);
            this.ApproachingLabel.name = "ApproachingLabel";
            this.ApproachingLabel.Alignment = TextAnchor.LowerLeft;
            this.ApproachingLabel.Color = Consts.Colors.White;

            this.LengthIcon = UIRect.Create<UIImage>(transform, "LengthIcon");
            this.LengthIcon.Sprite = Resources.Load<Sprite>(LengthIconPath);
            // The icons have fixed sizes of 18 and 20, and their labels sit 6 to the right of the
            // length icon.
            this.LengthIcon.Size = new Vector2(18, 18);
            this.LengthLabel = LabelFactory.Create(transform, 14, Consts.Fonts.Workouts.Roboto700);
            this.LengthLabel.name = "LengthLabel";
            this.LengthLabel.Alignment = TextAnchor.MiddleCenter;
            this.LengthLabel.Color = Consts.Colors.White;

            this.AscentIcon = UIRect.Create<UIImage>(transform, "AscentIcon");
            this.AscentIcon.Sprite = Resources.Load<Sprite>(AscentIconPath);
            this.AscentIcon.Size = new Vector2(20, 20);
            this.AscentLabel = LabelFactory.Create(transform, 14, Consts.Fonts.Workouts.Roboto700);
            this.AscentLabel.name = "AscentLabel";
            this.AscentLabel.Alignment = TextAnchor.MiddleCenter;
            this.AscentLabel.Color = Consts.Colors.White;
        }

        public override Vector2 GetParentPreferredSize()
        {
            // Width ends at the rightmost of the length and ascent labels, which lie right of both
            // text rows. Height is the caption plus the name plus two insets, floored at
            // MinHeight.
            float width = 2 * Inset + Mathf.Max(LengthLabel.Right, AscentLabel.Right);
            var height = NameLabel.Height + ApproachingLabel.Height + 2 * Inset;
            float height2 = Mathf.Max(MinHeight, height);
            return new Vector2(width, height2);
        }

        public override void SetPreferredSizes()
        {
            SetPreferredSize(this.NameLabel);
            SetPreferredSize(this.ApproachingLabel);
            SetPreferredSize(this.LengthLabel);
            SetPreferredSize(this.AscentLabel);

            // Layout runs right after sizing so the edges used for the card size are current.
            this.NameLabel.Height = Math.Min(this.NameLabel.Height, 33);
            this.LayoutChildren();
        }

        public override void Set(INotificationData data)
        {
            if (!(data is LiveSegmentIntroductionNotificationData notifData))
            {
                return;
            }

            NameLabel.Text = notifData.Name;
            // The caption text comes from localization and not from the notification data.
            ApproachingLabel.Text = I18n.Other.Get("approachingLiveSegmentLabel");
            LengthLabel.Text = notifData.Length;
            AscentLabel.Text = notifData.Ascent;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float cx = this.MaxImageSize / 2f + this.Inset;

            // The logo shrinks in proportion when the card is shorter than MinHeight, and it is
            // capped at MaxImageSize.
            var minSizeFraction = Mathf.Min(this.Height / MinHeight, 1.0f);
            this.StravaIcon.Size = this.MaxImageSize * minSizeFraction * Vector2.one;

            StravaIcon.Center = new Vector2(cx * minSizeFraction, Height / 2);

            ApproachingLabel.Left = MaxImageSize + 2 * Inset;
            ApproachingLabel.Top = Inset;

            NameLabel.Left = ApproachingLabel.Left;
            // The caption forms the top row and the name the second row, both starting after the
            // logo slot.
            NameLabel.Top = ApproachingLabel.Bottom;

            // The icon column starts one Inset after the wider text row. For example, a name
            // ending at 300 and a caption ending at 220, with an Inset of 16, give 316.
            float iconX = Mathf.Max(NameLabel.Right, ApproachingLabel.Right) + Inset;

            LengthIcon.Left = iconX;
            // The length pair lines up with the caption row and the ascent pair with the name row.
            LengthIcon.CenterY = ApproachingLabel.CenterY;

            AscentIcon.Left = iconX;
            AscentIcon.CenterY = NameLabel.CenterY;

            LengthLabel.Left = LengthIcon.Right + 6;
            LengthLabel.CenterY = LengthIcon.CenterY;

            // Both labels share the left edge taken from the length icon, so they stay aligned
            // even though the ascent icon is 2 units wider.
            AscentLabel.Left = LengthLabel.Left;
            AscentLabel.CenterY = AscentIcon.CenterY;
        }
    }
}
