/*
 * Builds a rounded route card button that shows a thumbnail, an elevation profile strip, a rating,
 * coins, flags and two columns of icon labels with route statistics. Initialize creates every
 * child once. Set takes a RouteOverview and hands each field to a setter, and most setters mark
 * NeedsLayoutChildren so that LayoutChildren repositions everything on the next pass. The virtual
 * Inset, VerticalSpace, FontSize and ProfileHeigth values and the virtual setters let subclasses
 * restyle the card or send values to other widgets. Layout starts from the rating in the top-left
 * corner: icons chain from right to left, statistic rows step down from the rating, and the
 * profile sits along the bottom edge.
 */
using Sydenor.Backend.Translation;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Route.Tiles.Widgets;
using Sydenor.UI.Workout.Common;
using RatingView = Sydenor.UI.Common.Rating.RatingView;
using Sydenor.Utils;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RouteViewBase : UIButton
    {
        private const string PlaceholderPath = "Images/RoutePlaceholder";
        private const string OverlayTopSpritePath = "Images/Icons/shadow-change-route-box";
        private const string OverlayBottomSpritePath = "Images/Icons/shadow-bottom-change-route-box";
        private const string LenghtLabelIconPath = "Images/Icons/RouteIcons/Distance";
        private const string ClimbLabelIconPath = "Images/Icons/RouteIcons/Elevation";
        private const string SlopeIconPath = "Images/Icons/RouteIcons/Slope";
        private const string LiveSegmentsLabelIconPath = "Images/Icons/RouteIcons/Strava";
        private const string ArImageIconPath = "Images/Icons/icon-ar-mini";
        private const string EstimatedTimeLabelIconPath = "Images/Icons/RouteIcons/Duration";
        private const string OnlineRidersIconPath = "Images/Icons/RouteIcons/OnlineRiders";

        /// <summary>
        /// Margin used on every side of the card and between chained icons.
        /// </summary>
        protected virtual float Inset { get; } = 16;

        /// <summary>
        /// Gap between the rating and the first statistics row, and between successive rows.
        /// </summary>
        protected virtual float VerticalSpace { get; } = 29;

        /// <summary>
        /// Font size applied to the name and to every statistic label during Initialize.
        /// </summary>
        protected virtual int FontSize { get; } = 16;

        protected virtual int ProfileHeigth { get { return 50; } }

        /// <summary>
        /// SetOnlineUsers shows the count only from this value upward.
        /// </summary>
        protected const int MinimalOnlineRidersToDisplay = 10;

        protected UILabel nameLabel;
        protected UIImage overlayTop;
        protected UIImage overlayBottom;
        protected UIImageLabel lengthLabel;
        protected UIImageLabel estimatedTimeLabel;
        protected UIImageLabel climbLabel;
        protected UIImageLabel slopeLabel;
        protected UIImageLabel liveSegmentsLabel;
        protected UIImageLabel onlineRidersLabel;
        protected CoinsView coinsView;
        protected CountryFlagImage flagImage;
        protected UICachedRawImageView backgroundImageView;
        protected TileRouteProfileView profileView;
        protected UIImage videoQualityImage;
        protected UIImage arImage;
        protected RatingView ratingView;

        protected override void Initialize()
        {
            base.Initialize();

            AddComponent<MouseOverPointer>();

            BackgroundColor = Colors.Black;
            // Children are clipped to the card, so with the 16-unit corner radius the background
            // and the profile get rounded corners.
            MaskChildren = true;

            SetCornerRadius(16);

            backgroundImageView = Create<UICachedRawImageView>(transform, "backgroundImageView");
            // The placeholder stays visible until SetBackground supplies a URL.
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);

            overlayTop = Create<UIImage>(transform, "overlayTop");
            overlayTop.Sprite = Resources.Load<Sprite>(OverlayTopSpritePath);

            overlayBottom = Create<UIImage>(transform, "overlayBottom");
            overlayBottom.Sprite = Resources.Load<Sprite>(OverlayBottomSpritePath);

            profileView = Create<TileRouteProfileView>(transform, "profileView");

            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            nameLabel.VerticalAlignment = VerticalAlignmentOptions.Top;
            // FontSize replaces the 16 passed to the factory.
            nameLabel.FontSize = FontSize;
            nameLabel.EnableWordWrapping = true;
            nameLabel.OverflowMode = TextOverflowModes.Ellipsis;

            lengthLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            lengthLabel.name = "lengthLabel";
            lengthLabel.Sprite = Resources.Load<Sprite>(LenghtLabelIconPath);
            lengthLabel.Image.Size = new Vector2(16, 16);
            lengthLabel.Label.Color = Colors.White;
            lengthLabel.Space = 5;
            lengthLabel.Label.FontSize = FontSize;

            estimatedTimeLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            estimatedTimeLabel.name = "estimatedTimeLabel";
            estimatedTimeLabel.Sprite = Resources.Load<Sprite>(EstimatedTimeLabelIconPath);
            estimatedTimeLabel.Image.Size = new Vector2(16, 16);
            estimatedTimeLabel.Label.Color = Colors.White;
            estimatedTimeLabel.Space = 5;
            estimatedTimeLabel.Label.FontSize = FontSize;

            climbLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            climbLabel.name = "climbLabel";
            climbLabel.Sprite = Resources.Load<Sprite>(ClimbLabelIconPath);
            climbLabel.Image.Size = new Vector2(16, 16);
            // With PreserveAspect off, the elevation icon is stretched to the same 16 by 16 box as
            // the distance icon instead of keeping its sprite's proportions.
            climbLabel.Image.Width = lengthLabel.Image.Width;
            climbLabel.Image.PreserveAspect = false;
            climbLabel.Label.Color = Colors.White;
            climbLabel.Space = 5;
            climbLabel.Label.FontSize = FontSize;

            slopeLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            slopeLabel.name = "slopeLabel";
            slopeLabel.Sprite = Resources.Load<Sprite>(SlopeIconPath);
            // Uses half the sprite's native size; for example, a 32 by 32 sprite shows at 16 by
            // 16.
            slopeLabel.Image.Size = slopeLabel.Image.NativeSize / 2;
            slopeLabel.Label.Color = Colors.White;
            slopeLabel.Space = 3;
            slopeLabel.Label.FontSize = FontSize;

            onlineRidersLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            onlineRidersLabel.name = "onlineRidersLabel";
            onlineRidersLabel.Sprite = Resources.Load<Sprite>(OnlineRidersIconPath);
            onlineRidersLabel.Image.Size = slopeLabel.Image.NativeSize / 2;
            onlineRidersLabel.Label.Color = Colors.White;
            onlineRidersLabel.Space = 5;
            onlineRidersLabel.Label.FontSize = FontSize;

            liveSegmentsLabel = ImageLabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            liveSegmentsLabel.name = "liveSegmentsLabel";
            liveSegmentsLabel.Sprite = Resources.Load<Sprite>(LiveSegmentsLabelIconPath);
            // Scaled so its width matches the distance icon's while keeping its aspect ratio. A 32
            // by 20 native sprite gets the factor 16/32 and ends at 16 by 10.
            liveSegmentsLabel.Image.Size = liveSegmentsLabel.Image.NativeSize;
            liveSegmentsLabel.Image.Size *= lengthLabel.Image.Width / liveSegmentsLabel.Image.Width;
            liveSegmentsLabel.Label.Color = Colors.White;
            liveSegmentsLabel.Space = 5;
            liveSegmentsLabel.Label.FontSize = FontSize;

            flagImage = Create<CountryFlagImage>(transform, "flagImage");
            flagImage.Size = new Vector2(24, 16);

            videoQualityImage = Create<UIImage>(transform, "videoQualityImage");
            // Stays hidden until SetVideoQuality passes it to RouteVideoQualityHelper.
            videoQualityImage.Hidden = true;

            arImage = Create<UIImage>(transform, "arImage");
            arImage.Sprite = Resources.Load<Sprite>(ArImageIconPath);
            arImage.Size = arImage.NativeSize / 2;
            coinsView = Create<CoinsView>(transform, null);
            coinsView.name = "coinsView";
            coinsView.SetStyle(PointsViewBase.StyleType.Small);
            ratingView = Create<RatingView>(transform, null);

        }

        /// <summary>
        /// Fills the card from one route. Initialize must already have created the children.
        /// </summary>
        public void Set(RouteOverview route, UnitSystem unitSystem)
        {
            SetName(route.Name);
            SetLength(route.DistanceMeters, unitSystem);

            // Without geometry, the profile keeps whatever it showed before.
            if (route.SimplifiedGeometryPoints != null)
            {
                SetProfile(route.SimplifiedGeometryPoints.ToList(), route.UserProgress, route.AscendedMeters);
            }

            // A missing thumbnail or medium size yields null, which SetBackground turns into the
            // placeholder.
            SetBackground(route.Thumbnails?.Medium?.ToString());

            SetFlag(route.CountryCodeIso);
            SetClimb(route.AscendedMeters, unitSystem);
            SetLiveSegments(route.StravaSegmentsCount);
            SetVideoQuality(route.VideoQuality);
            // The cast drops any fraction, so a rating of 4.7 shows as 4.
            SetRating((int)route.Rating);

            // With no Flags, the AR icon keeps its previous visibility.
            if (route.Flags != null)
            {
                SetARFlag(route.Flags.Contains("ar"));
            }

            // The estimated time is passed in seconds.
            SetEstimatedTime(route.EstimatedTime.TotalSeconds);
            SetOnlineUsers(route.OnlineRidersCount);
            SetCoins(route.CoinsForCompletion);
        }
        public void SetCoins(int coins)
        {
            coinsView.Set(coins);
            NeedsLayoutChildren = true;
        }

        public void SetVideoQuality(int quality)
        {
            RouteVideoQualityHelper.SetVideoQualityIcon(quality, videoQualityImage);
            NeedsLayoutChildren = true;
        }

        public void SetName(string routeName)
        {
            nameLabel.Text = routeName;
            NeedsLayoutChildren = true;
        }

        public virtual void SetLength(double routeLength, UnitSystem unitSystem)
        {
            lengthLabel.Text = Sydenor.Backend.Utils.Units.FormatDistance(routeLength, unitSystem);
            NeedsLayoutChildren = true;
        }

        public virtual void SetProfile(List<RouteGeometryPointData> geometry, float userProgress, int ascendedMeters)
        {
            profileView.Set(geometry, userProgress, ascendedMeters);
            NeedsLayoutChildren = true;
        }

        public static string FormatSlopeNoDecimals(double slope)
        {
            // Mathf.RoundToInt returns the even integer on a .5 tie, so 2.5 gives "2%" and 3.5
            // gives "4%". A value of 4.6 gives "5%".
            int roundedSlope = Mathf.RoundToInt((float)slope);
            return string.Format("{0}%", roundedSlope);
        }

        public void SetSlope(double averageSlope, double maxSlope)
        {
            var averageSlopeText = FormatSlopeNoDecimals(averageSlope);
            var maxSlopeText = FormatSlopeNoDecimals(maxSlope);
            // The word before the maximum is looked up in the workout translations.
            var maxSlopeLabelText = I18n.Workout.Get("max");
            SetSlopeText(averageSlopeText, maxSlopeText, maxSlopeLabelText);
            NeedsLayoutChildren = true;
        }

        protected virtual void SetSlopeText(string avgSlopeValueText, string maxSlopeValueText, string maxLabel)
        {
            // With 3.4 and 12.7 formatted and a label L, this gives "3% (L 13%)".
            slopeLabel.Text = avgSlopeValueText + " (" + maxLabel + " " + maxSlopeValueText + ")";
        }

        public virtual void SetClimb(double climb, UnitSystem unitSystem)
        {
            climbLabel.Text = Sydenor.Backend.Utils.Units.FormatClimb(climb, unitSystem);
            NeedsLayoutChildren = true;
        }

        public void SetOnlineUsers(int online)
        {
            // With the threshold at 10, nine riders hide the label and leave its old text, while
            // ten riders show "10".
            onlineRidersLabel.Hidden = online < MinimalOnlineRidersToDisplay;

            if (online >= MinimalOnlineRidersToDisplay)
            {
                onlineRidersLabel.Text = online.ToString();
            }

            NeedsLayoutChildren = true;
        }

        public void SetLiveSegments(int liveSegmentsCount)
        {
            // Zero or negative counts hide the label and return without requesting a layout. A
            // count of 3 becomes "3×".
            if (liveSegmentsCount < 1)
            {
                liveSegmentsLabel.Hidden = true;
                return;
            }

            liveSegmentsLabel.Text = string.Format("{0}×", liveSegmentsCount);
            liveSegmentsLabel.Hidden = false;
            NeedsLayoutChildren = true;
        }

        public virtual void SetEstimatedTime(double time)
        {
            estimatedTimeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style2);
            NeedsLayoutChildren = true;
        }

        public void SetFlag(string countryCode)
        {
            flagImage.CountryCode = countryCode;
        }

        public void SetBackground(string backgroundUrl)
        {
            if (backgroundUrl != null)
            {
                // A URL replaces the placeholder texture through the cached image view.
                backgroundImageView.Url = backgroundUrl;
                return;
            }

            // Load placeholder
            backgroundImageView.Url = null;
            // Url is cleared before the placeholder texture is set again, so the card falls back
            // to the image it starts with.
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
        }

        public void SetRating(int rating)
        {
            ratingView.SetRating(rating);
        }
        public void SetARFlag(bool isAr)
        {
            arImage.Hidden = !isAr;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The background fills the whole card. Every pass recomputes all positions from the
            // current Width and Height.
            backgroundImageView.Width = Width;
            backgroundImageView.Height = Height;

            LayoutProfile();

            overlayTop.Width = Width;
            // Each overlay is half its texture's height; for example, a 200-pixel texture gives
            // 100.
            overlayTop.Height = overlayTop.Sprite.texture.height / 2;

            overlayBottom.Width = Width;
            overlayBottom.Height = overlayBottom.Sprite.texture.height / 2;
            overlayBottom.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            // The rating anchors the top-left corner, and its centre line is shared by the icons
            // on the right.
            ratingView.Position = new Vector2(Inset, Inset);
            float layoutRight = Width;
            float ratingCenterY = ratingView.CenterY;

            // Each visible icon is placed Inset to the left of the previous one and moves the
            // right edge leftward; hidden icons are skipped, so the coins slide right. With Width
            // 400, Inset 16 and a 24-wide quality icon, the quality icon spans 360 to 384 and the
            // AR icon ends at 344.
            if (videoQualityImage.Hidden == false)
            {
                videoQualityImage.Right = layoutRight - Inset;
                videoQualityImage.CenterY = ratingCenterY;
                layoutRight = videoQualityImage.Left;
            }

            if (arImage.Hidden == false)
            {
                arImage.Right = layoutRight - Inset;
                arImage.CenterY = ratingCenterY;
                layoutRight = arImage.Left;
            }

            // Coins are always placed, after whichever icons are visible.
            coinsView.TrimSize();
            coinsView.Right = layoutRight - Inset;
            coinsView.CenterY = ratingCenterY;

            // The first row's centre sits VerticalSpace below the rating, and each later row adds
            // another VerticalSpace.
            float layoutTop = ratingView.Bottom + VerticalSpace;

            lengthLabel.TrimSize();
            lengthLabel.Left = Inset;
            lengthLabel.CenterY = layoutTop;

            estimatedTimeLabel.TrimSize();
            estimatedTimeLabel.Left = Inset;
            estimatedTimeLabel.CenterY = lengthLabel.CenterY + VerticalSpace;

            liveSegmentsLabel.TrimSize();
            liveSegmentsLabel.Left = Inset;
            liveSegmentsLabel.CenterY = estimatedTimeLabel.CenterY + VerticalSpace;

            // The right column mirrors the left rows: slope beside length, climb beside time, and
            // online riders beside live segments.
            slopeLabel.TrimSize();
            slopeLabel.Right = Width - Inset;
            slopeLabel.CenterY = lengthLabel.CenterY;

            climbLabel.TrimSize();
            climbLabel.Right = Width - Inset;
            climbLabel.CenterY = estimatedTimeLabel.CenterY;

            onlineRidersLabel.TrimSize();
            onlineRidersLabel.Right = Width - Inset;
            onlineRidersLabel.CenterY = liveSegmentsLabel.CenterY;

            flagImage.Layout(0, 1, 0, 1, Inset, 0, 0, Inset);

            // The name fills the space right of the flag, with an Inset gap on both sides. With
            // the flag's right edge at 40 and Width 400, it is 328 wide and starts at 56.
            nameLabel.Width = Width - flagImage.Right - 2 * Inset;
            nameLabel.Height = 46;
            nameLabel.Left = flagImage.Right + Inset;
            nameLabel.CenterY = flagImage.CenterY;
        }

        private void LayoutProfile()
        {
            // The profile strip spans the full width at ProfileHeigth height, with its bottom on
            // the card's bottom edge.
            profileView.Width = Width;
            profileView.Height = ProfileHeigth;
            profileView.Left = 0;
            profileView.Bottom = Height;
        }
    }
}
