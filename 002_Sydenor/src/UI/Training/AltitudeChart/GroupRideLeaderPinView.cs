/*
 * Builds a group ride leader pin from layered parts. A black 39 × 45 base sits behind a 30 × 35
 * pin-shaped foreground, which takes over the base icon. A black circular badge holds a star.
 * SetColor tints only the foreground, so the black base stays visible around it as an outline.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class GroupRideLeaderPinView : RiderPinView
    {
        private const int GroupRideLeaderIconSize = 14;
        private const int GroupRideLeaderIconBackgroundSize = 20;
        private const int BackgroundPinWidth = 39;
        private const int BackgroundPinHeight = 45;
        private const int ForegroundPinWidth = 30;
        private const int ForegroundPinHeight = 35;

        private const string GroupRideLeaderIcon = "Images/Icons/icon-leader-star";
        private const string RiderPinIcon = "Images/AltitudeChart/pin-rider";

        private UIView leaderIconBackground;
        private UIImage leaderIcon;
        private UIImage foreground;

        protected override void Initialize()
        {
            base.Initialize();
            
            // The base pin's own color stays black; tinting is redirected to the foreground in
            // SetColor.
            Color = Colors.Black;

            foreground = UIRect.Create<UIImage>(transform);
            foreground.Sprite = Resources.Load<Sprite>(RiderPinIcon);
            foreground.Size = new Vector2(ForegroundPinWidth, ForegroundPinHeight);

            // Reparenting the inherited icon into the foreground makes it follow the foreground's
            // position.
            icon.Parent = foreground.transform;
            
            leaderIconBackground = UIRect.Create<UIView>(transform);
            leaderIconBackground.BackgroundColor = Colors.Black;
            leaderIconBackground.Size = new Vector2(GroupRideLeaderIconBackgroundSize, GroupRideLeaderIconBackgroundSize);
            // A corner radius of half the size (10 of 20) turns the badge into a circle.
            leaderIconBackground.SetCornerRadius(GroupRideLeaderIconBackgroundSize / 2f);

            leaderIcon = UIRect.Create<UIImage>(leaderIconBackground.transform);
            leaderIcon.Sprite = Resources.Load<Sprite>(GroupRideLeaderIcon);
            leaderIcon.Size = new Vector2(GroupRideLeaderIconSize, GroupRideLeaderIconSize);
        }

        /// <summary>
        /// Replaces the base tint so the rider color lands on the foreground only.
        /// </summary>
        public override void SetColor(Color color)
        {
            foreground.Color = color;
        }

        /// <summary>
        /// Reports the larger black base size as the pin's size.
        /// </summary>
        protected override Vector2 GetSize()
        {
            return new Vector2(BackgroundPinWidth, BackgroundPinHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            foreground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            leaderIconBackground.Layout(1, 0, 1, 0, 0, 0, 0, 0);
            leaderIcon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
    }
}
