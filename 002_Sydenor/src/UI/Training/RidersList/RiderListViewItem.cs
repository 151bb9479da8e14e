/*
 * Draws one row of the riders list. Initialize builds a horizontal layout holder with columns for
 * order, avatar, country flag, name, finish flag, team, W/kg, speed and distance or time gap, plus
 * a highlight frame over the whole row. SetRider fills the row for one rider, where
 * double.MinValue means a value is missing. It then chooses which columns are visible from the
 * screen scale and requests a relayout. LayoutChildren sizes the holder and frame to the row and
 * lays out the flag one frame later.
 */
using Units = Sydenor.Backend.Utils.Units;
using System.Collections;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace Sydenor.UI.Training.RidersList
{
    public class RiderListViewItem : UIListViewItem
    {
        /// <summary>
        /// The data source also returns this value as every row's height, and several columns use
        /// it as their preferred height.
        /// </summary>
        public const int ViewHeight = 45;

        private const float AvatarBorderWidth = 2f;
        private const string FinishFlagSprite = "Images/Icons/icon-finish";
        private const string HighlightSprite = "Images/Backgrounds/frame";
        private static readonly Color LightBackground = Colors.Black25;
        private static readonly Color DarkBackground = Colors.Black50;

        protected UIRect layoutHolder;
        protected UILabel speedLabel;
        private UILabel orderLabel;
        private AvatarView avatar;
        private UILabel nameLabel;
        private UIRect countryHolder;
        private CountryFlagImage flagImage;
        private UILabel teamLabel;
        private UILabel distanceTimeGapLabel;
        private UIImage frame; 
        private UIImage finishedImage;

        private UILabel wKgLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // The horizontal layout group places the holder's children in sibling order, so
            // creation order sets the column order.
            layoutHolder = UIRect.Create<UIRect>(transform, nameof(layoutHolder));
            var layoutGroup = layoutHolder.AddComponent<HorizontalLayoutGroup>();
            layoutGroup.spacing = 3f;
            layoutGroup.childForceExpandHeight = false;
            layoutGroup.childForceExpandWidth = false;
            layoutGroup.childAlignment = TextAnchor.MiddleLeft;

            // The frame is a child of the row, not of the layout holder, so the layout group does
            // not place it. It is sized to the full row in LayoutChildren.
            frame = UIRect.Create<UIImage>(transform, "frame");
            frame.Sprite = Resources.Load<Sprite>(HighlightSprite);
            frame.Active = false;
            frame.ImageType = Image.Type.Sliced;

            orderLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            orderLabel.name = nameof(orderLabel);
            orderLabel.Color = Colors.White;
            orderLabel.Alignment = TextAnchor.MiddleCenter;
            var orderLayout = orderLabel.AddComponent<LayoutElement>();
            orderLayout.preferredWidth = 45;
            orderLayout.minWidth = 45;
            orderLayout.preferredHeight = 45;

            avatar = UIRect.Create<AvatarView>(layoutHolder.transform, nameof(avatar));
            avatar.BorderWidth = AvatarBorderWidth;
            avatar.Size = new Vector2(34, 34);
            var avatarLayout = avatar.AddComponent<LayoutElement>();
            avatarLayout.preferredWidth = avatar.Width;
            avatarLayout.minWidth = avatar.Width;
            avatarLayout.preferredHeight = avatar.Height;

            countryHolder = UIRect.Create<UIRect>(layoutHolder.transform, nameof(countryHolder));
            var countryHolderLayout = countryHolder.AddComponent<LayoutElement>();
            countryHolderLayout.preferredWidth = 39;
            countryHolderLayout.minWidth = 39;
            countryHolderLayout.preferredHeight = 45;
            
            // The flag sits inside a fixed 39x45 holder, so the layout group sizes the holder
            // while the flag keeps its own 33x22 size.
            flagImage = UIRect.Create<CountryFlagImage>(countryHolder.transform);
            flagImage.Size = new Vector2(33, 22);
            
            nameLabel = LabelFactory.Create(layoutHolder.transform, 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.EnableAutoSizing = true;
            nameLabel.FontSizeMin = 12;
            nameLabel.FontSizeMax = 16;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            var nameLayout = nameLabel.AddComponent<LayoutElement>();
            nameLayout.preferredWidth = 109;
            nameLayout.minWidth = 109f;

            finishedImage = UIRect.Create<UIImage>(layoutHolder.transform, nameof(finishedImage));
            finishedImage.Sprite = Resources.Load<Sprite>(FinishFlagSprite);
            // The finish-flag icon uses its sprite's native size, inside a 25-wide layout slot.
            finishedImage.Size = finishedImage.NativeSize;
            var finishedImageLayout = finishedImage.AddComponent<LayoutElement>();
            finishedImageLayout.preferredWidth = 25;
            finishedImageLayout.minWidth = 25f;

            teamLabel = LabelFactory.Create(layoutHolder.transform, 16, FontTypeFace.Proportional);
            teamLabel.name = nameof(teamLabel);
            teamLabel.Color = Colors.White;
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.EnableAutoSizing = true;
            teamLabel.FontSizeMin = 12;
            teamLabel.FontSizeMax = 16;
            teamLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            var teamLayout = teamLabel.AddComponent<LayoutElement>();
            // Team is the only column with flexible width, so it takes whatever width the fixed
            // columns leave over.
            teamLayout.flexibleWidth = 1f;
            teamLayout.preferredHeight = ViewHeight;

            speedLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            speedLabel.name = nameof(speedLabel);
            speedLabel.Color = Colors.White;
            speedLabel.Alignment = TextAnchor.MiddleRight;
            // Only the component is added here; its widths are set at the end of Initialize.
            speedLabel.AddComponent<LayoutElement>();
            
            distanceTimeGapLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            distanceTimeGapLabel.name = nameof(distanceTimeGapLabel);
            distanceTimeGapLabel.Color = Colors.White;
            distanceTimeGapLabel.Alignment = TextAnchor.MiddleRight;
            var distanceTimeGapLayout = distanceTimeGapLabel.AddComponent<LayoutElement>();
            distanceTimeGapLayout.preferredWidth = 160;
            distanceTimeGapLayout.minWidth = 160;
            distanceTimeGapLayout.preferredHeight = ViewHeight;

            wKgLabel = LabelFactory.Create(layoutHolder.transform, 19, Fonts.DriveMonoExtraBold);
            wKgLabel.name = nameof(wKgLabel);
            wKgLabel.Color = Colors.White;
            wKgLabel.Alignment = TextAnchor.MiddleRight;
            var wKgLayout = wKgLabel.AddComponent<LayoutElement>();
            wKgLayout.preferredWidth = 114;
            wKgLayout.minWidth = 114;
            wKgLayout.preferredHeight = ViewHeight;

            // The holder's children were created as order 0, avatar 1, country 2, name 3, finish
            // 4, team 5, speed 6, gap 7 and W/kg 8. Moving W/kg to index 6 puts it between team
            // and speed, so the gap column ends up last.
            wKgLabel.transform.SetSiblingIndex(6);
            var speedLabelLayout = speedLabel.GetComponent<LayoutElement>();
            speedLabelLayout.preferredWidth = 114;
            speedLabelLayout.minWidth = 114;
            speedLabelLayout.preferredHeight = ViewHeight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The holder is 25 units narrower than the row, while the frame covers the full row.
            layoutHolder.Size = new Vector2(Size.x - 25, Size.y);
            frame.Size = Size;
            
            // flagImage.Layout runs one frame after this layout pass rather than inside it. Each
            // LayoutChildren call starts its own coroutine.
            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame()
        {
            yield return null;
            flagImage.Layout();
        }

        /// <summary>
        /// The switch matches exact float values. A larger scale hides more columns: 1.0 shows all,
        /// 1.1 hides team, 1.2 and 1.3 also hide speed, and 1.4 and 1.5 also hide W/kg. Any other
        /// scale, such as 1.05f, leaves visibility as the previous call set it.
        /// </summary>
        private void SetActiveColumns(float screenScale)
        {
            switch (screenScale)
            {
                case 1.1f:
                    teamLabel.Active = false;
                    speedLabel.Active = true;
                    wKgLabel.Active = true;
                    break;
                case 1.2f:
                case 1.3f:
                    teamLabel.Active = false;
                    speedLabel.Active = false;
                    wKgLabel.Active = true;
                    break;
                case 1.4f:
                case 1.5f:
                    teamLabel.Active = false;
                    speedLabel.Active = false;
                    wKgLabel.Active = false;
                    break;
                case 1.0f:
                    teamLabel.Active = true;
                    speedLabel.Active = true;
                    wKgLabel.Active = true;
                    break;
            }
        }
        
        public void SetRider(IRouteRider rider, int order, UnitSystem unitSystem, string avatarUrl,
            Color riderColor, string riderName, string countryCode, string teamName, double wKg, double speed,
            bool isLeader, double leaderRouteDistance, double routeDistance, double leaderFinishTime,
            double finishTime, bool followedRider, bool onlineRace, float screenScale)
        {
            SetActiveColumns(screenScale);
            
            flagImage.Active = !string.IsNullOrEmpty(countryCode);
            flagImage.CountryCode = countryCode;

            // The rank number is only shown in online races; otherwise the label gets a single
            // space.
            orderLabel.Text = onlineRace ? $"{order}." : " ";
            // Shading alternates on the rank, not the row index: rank 2 is light and rank 3 is
            // dark.
            BackgroundColor = order % 2 == 0 ? LightBackground : DarkBackground;

            // The finish flag is made Clear rather than deactivated, so it keeps its slot and the
            // other columns do not shift.
            finishedImage.Color = finishTime > double.MinValue ? Colors.White : Colors.Clear;
            
            // Rows are recycled, so every branch sets the icon or URL, the border colour, the
            // border width and the name again.
            if (rider is GhostRider)
            {
                avatar.SetResourceIcon(AvatarView.IconType.Ghost);
                avatar.BorderColor = riderColor;
                avatar.BorderWidth = AvatarBorderWidth;
                nameLabel.Text = riderName;
            }
            else if (rider is StravaRider stravaRider)
            {
                // An effort type other than Kom, Qom or Pr sets no icon, so the avatar keeps
                // whatever the recycled row showed before.
                switch (stravaRider.EffortType)
                {
                    case EffortType.Kom:
                        avatar.SetResourceIcon(AvatarView.IconType.StravaKom);
                        break;
                    case EffortType.Qom:
                        avatar.SetResourceIcon(AvatarView.IconType.StravaQom);
                        break;
                    case EffortType.Pr:
                        avatar.SetResourceIcon(AvatarView.IconType.StravaPr);
                        break;
                }
                
                avatar.BorderColor = Color.clear;
                avatar.BorderWidth = 0.0f;
                // Strava riders show the rider's own short name, not the riderName argument.
                nameLabel.Text = rider.NameShort;
            }
            else
            {
                avatar.Url = avatarUrl;
                avatar.BorderColor = riderColor;
                avatar.BorderWidth = AvatarBorderWidth;
                nameLabel.Text = riderName;
            }
            
            teamLabel.Text = teamName;

            // Only the followed rider gets the frame, tinted with that rider's colour.
            frame.Active = followedRider;
            if (followedRider)
                frame.Color = riderColor;

            // Once the leader has a finish time, the leader shows that time. A finished rider
            // shows the time behind, for example leader 3600 s and rider 3645 s gives "+" and 45
            // s. A rider still riding shows the distance behind, with no "+".
            if (leaderFinishTime > double.MinValue)
            {
                if (isLeader)
                    distanceTimeGapLabel.Text = TimeFormatter.Format(leaderFinishTime, TimeFormat.Style5);
                else
                    distanceTimeGapLabel.Text = finishTime > double.MinValue
                        ? "+" + TimeFormatter.Format(finishTime - leaderFinishTime, TimeFormat.Style13)
                        : Units.FormatDistance(leaderRouteDistance - routeDistance, unitSystem);
            }
            else if (onlineRace)
            {
                // In an online race before anyone finishes, the leader shows distance covered and
                // the others show "+" and the distance behind. For example, 12000 minus 11500
                // gives 500 in the chosen units.
                distanceTimeGapLabel.Text = isLeader
                    ? Units.FormatDistance(routeDistance, unitSystem)
                    : "+" + Units.FormatDistance(leaderRouteDistance - routeDistance, unitSystem);
            }
            else
            {
                distanceTimeGapLabel.Text = Units.FormatDistance(routeDistance, unitSystem);
            }
            
            // A missing W/kg or speed (double.MinValue) is shown as "-".
            wKgLabel.Text = wKg > double.MinValue ? Units.FormatWkg(wKg) : "-";
            speedLabel.Text = speed > double.MinValue ? Units.FormatSpeed(speed, unitSystem) : "-";

            // Asks for a fresh layout pass, which also runs the deferred flag layout.
            NeedsLayoutChildren = true;
        }
    }
}
