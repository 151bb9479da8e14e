/*
 * Lays out a larger route card for the ride-next dialog on top of RouteViewBase. It adds a centred
 * row of three icons with big labels for distance, climb and estimated time. It also redirects the
 * base's SetLength, SetClimb and SetEstimatedTime into those labels instead of the base's compact
 * ones. LayoutChildren runs the base layout first, then hides the compact labels and the bottom
 * overlay and moves the shared widgets to fixed positions, so its values override the base ones.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RouteView : RouteViewBase
    {
        protected const string EtaIconPath = "Images/Icons/icon-nav-eta";
        protected const string RouteIconPath = "Images/Icons/icon-nav-route";
        protected const string ElevationIconPath = "Images/Icons/icon-nav-elevation";

        protected UILabel distanceLabel;
        protected UILabel elevationLabel;
        protected UILabel durationLabel;
        protected UIImage distanceImage;
        protected UIImage elevationImage;
        protected UIImage durationImage;

        protected override void Initialize()
        {
            base.Initialize();

            // The rating gets a fixed size of 90 by 16 before the base layout positions it.
            ratingView.Size = new Vector2(90, 16);

            distanceImage = Create<UIImage>(transform, "distanceImage");
            distanceImage.Sprite = Resources.Load<Sprite>(RouteIconPath);
            elevationImage = Create<UIImage>(transform, "elevationImage");
            elevationImage.Sprite = Resources.Load<Sprite>(ElevationIconPath);
            durationImage = Create<UIImage>(transform, "durationImage");
            durationImage.Sprite = Resources.Load<Sprite>(EtaIconPath);

            // All three value labels use a 26-point proportional white font, larger than the
            // base's labels.
            distanceLabel = LabelFactory.Create(transform, 26, FontTypeFace.Proportional);
            distanceLabel.name = "distanceLabel";
            distanceLabel.Color = Colors.White;

            elevationLabel = LabelFactory.Create(transform, 26, FontTypeFace.Proportional);
            elevationLabel.name = "elevationLabel";
            elevationLabel.Color = Colors.White;

            durationLabel = LabelFactory.Create(transform, 26, FontTypeFace.Proportional);
            durationLabel.name = "durationLabel";
            durationLabel.Color = Colors.White;

            distanceImage.Size = new Vector2(29.54f, 26.67f);
            elevationImage.Size = new Vector2(33, 33);
            durationImage.Size = new Vector2(40, 40);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // These are hidden again on every layout pass, because base setters such as
            // SetLiveSegments and SetOnlineUsers can unhide them.
            onlineRidersLabel.Hidden = true;
            slopeLabel.Hidden = true;
            liveSegmentsLabel.Hidden = true;
            lengthLabel.Hidden = true;
            climbLabel.Hidden = true;
            estimatedTimeLabel.Hidden = true;

            overlayBottom.Hidden = true;

            // Labels are trimmed to their text before centring, so CenterX works on the fitted
            // width.
            elevationLabel.TrimWidth();
            durationLabel.TrimWidth();
            distanceLabel.TrimWidth();

            flagImage.Size = new Vector2(40, 24.73f);

            flagImage.Left = 24;
            flagImage.Top = 35.64f;

            // The name takes half the card width. In Overflow mode it may run past that width,
            // where the base setting truncates with an ellipsis.
            nameLabel.Width = Width / 2;
            nameLabel.FontSize = 20;
            nameLabel.Left = 88;
            nameLabel.Top = 24;
            nameLabel.OverflowMode = TMPro.TextOverflowModes.Overflow;

            videoQualityImage.Top = 48;
            // Fixed offsets replace the base's right-to-left chain, so arImage sits at Width minus
            // 56 whether or not the video quality icon is shown.
            videoQualityImage.Right = Width - 24;
            arImage.Top = 48;
            arImage.Right = Width - 56;
            coinsView.CenterY = arImage.CenterY;
            coinsView.Right = arImage.Left - 11;

            ratingView.Top = 24;
            ratingView.Right = Width - 24;

            // The elevation icon anchors the row at the horizontal centre. For example, at Width
            // 600 its 33-wide icon spans 283.5 to 316.5, which puts the distance icon's right edge
            // at 181.36 and the duration icon's left edge at 407.5.
            elevationImage.Top = 248;
            elevationImage.CenterX = Width / 2;
            distanceImage.CenterY = elevationImage.CenterY;
            durationImage.CenterY = elevationImage.CenterY;
            distanceImage.Right = elevationImage.Left - 102.14f;
            durationImage.Left = elevationImage.Right + 91;

            elevationLabel.CenterX = elevationImage.CenterX;
            durationLabel.CenterX = durationImage.CenterX;
            distanceLabel.CenterX = distanceImage.CenterX;
            // The elevation label sits 28 below its icon, and the other two labels share its
            // centre line.
            elevationLabel.Top = elevationImage.Bottom + 28;
            durationLabel.CenterY = elevationLabel.CenterY;
            distanceLabel.CenterY = elevationLabel.CenterY;
        }

        public override void SetLength(double routeLength, UnitSystem unitSystem)
        {
            distanceLabel.Text = Sydenor.Backend.Utils.Units.FormatDistance(routeLength, unitSystem);
            // Requests a layout so the new text is trimmed and recentred under its icon.
            NeedsLayoutChildren = true;
        }

        public override void SetEstimatedTime(double time)
        {
            durationLabel.Text = TimeFormatter.Format(time, TimeFormat.Style2);
            NeedsLayoutChildren = true;
        }

        public override void SetClimb(double climb, UnitSystem unitSystem)
        {
            elevationLabel.Text = Sydenor.Backend.Utils.Units.FormatClimb(climb, unitSystem);
            NeedsLayoutChildren = true;
        }
    }
}
