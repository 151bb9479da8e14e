/*
 * Builds a fixed-size dark card with rounded corners that shows a rider's avatar, a localized
 * heading, the rider's short name and a country flag. Initialize creates and styles the four
 * children. SetRider copies rider fields into those children, so it has to run after Initialize.
 * LayoutChildren then positions them: the avatar sits on the left, the heading and name are placed
 * in the middle, the name's bottom edge is aligned with the avatar's, and the flag follows just
 * past the name.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorFollowedRiderInfoView : UIView
    {
        private AvatarView avatar;
        private UILabel titleLabel;
        private UILabel nameLabel;
        private CountryFlagImage flagImage;

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            BackgroundColor = Colors.Black;
            Size = new Vector2(368, 96);

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.BorderWidth = 4;
            avatar.Size = new Vector2(56, 56);

            titleLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            titleLabel.Color = Colors.White50;
            titleLabel.Text = I18n.Training.Get("spectatorFollowedRiderChangedTitle");
            titleLabel.Size = new Vector2(220, 21);

            nameLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            nameLabel.Color = Colors.White;
            nameLabel.Size = new Vector2(220, 42);
            // Auto-sizing lets a long name shrink from 36 down to 19 to fit the fixed 220-wide
            // box. Text that still does not fit is truncated rather than allowed to overflow.
            nameLabel.EnableAutoSizing = true;
            nameLabel.FontSizeMax = 36;
            nameLabel.FontSizeMin = 19;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            flagImage = UIRect.Create<CountryFlagImage>(transform);
            flagImage.Size = new Vector2(33, 22);
        }

        public void SetRider(IRouteRider rider)
        {
            avatar.Url = rider.AvatarUrl;
            avatar.BackgroundColor = rider.UserColor;
            nameLabel.Text = rider.NameShort;
            flagImage.CountryCode = rider.CountryCode;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);

            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);
            nameLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // This overrides the vertical position that Layout just gave the name, so the name
            // shares a bottom edge with the avatar. It depends on the avatar having been laid out
            // on the line above.
            nameLabel.Bottom = avatar.Bottom;

            // The flag is positioned from the name label's final placement, so this has to come
            // after the name is moved.
            flagImage.CenterY = nameLabel.CenterY;
            flagImage.Left = nameLabel.Right + 10;
        }
    }
}
