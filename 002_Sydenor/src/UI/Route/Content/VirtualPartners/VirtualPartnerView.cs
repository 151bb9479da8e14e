/*
 * A list row that shows one virtual partner: an avatar on the left, the name beside it, and a
 * right-hand column with a time figure at the top and a power figure at the bottom. Initialize
 * builds the child views once. The setters then fill them in and set NeedsLayoutChildren, so
 * LayoutChildren places everything again on the next pass. The power label is shared by two
 * display modes. Whichever of SetFtp or SetPower was called last decides its icon and text.
 */
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;
using Fonts = Sydenor.UI.Common.Consts.Fonts;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnerView : UIListViewItem
    {
        private const float AvatarSize = 40;
        private const float IconSize = 20;
        private const float Spacing = 16;
        /// <summary>
        /// Both right-column labels start this far from the right edge, and the name label's width
        /// is reduced by the same amount.
        /// </summary>
        private const float RightColumnWidth = 160;
        private const float Inset = 12;
        
        private const string IconTime = "Images/Icons/icon-clock-new";
        private const string IconPower = "Images/Icons/icon-power-new";
        private const string IconFtp = "Images/Icons/icon-ftp-hr";
        
        public const float ViewHeight = 80;

        private AvatarView avatar;
        private UILabel nameLabel;
        private UIImageLabel timeLabel;
        private UIImageLabel powerLabel;

        protected override void Initialize()
        {
            base.Initialize();

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.Size = new Vector2(AvatarSize, AvatarSize);

            // The 125x22 size is only a starting value, because LayoutChildren recomputes the name
            // label's size from the row width.
            nameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            nameLabel.Size = new Vector2(125, 22);

            timeLabel = UIRect.Create<UIImageLabel>(transform);
            timeLabel.name = "timeLabel";
            timeLabel.HorizontalAlignment = HorizontalAlignment.Left;
            timeLabel.Label.Font = Fonts.DriveMonoExtraBold;
            timeLabel.Label.Color = Colors.White;
            timeLabel.Label.FontSize = 14;
            timeLabel.Image.Size = new Vector2(IconSize, IconSize);
            timeLabel.Image.Sprite = Resources.Load<Sprite>(IconTime);

            // No sprite is set here; SetFtp or SetPower picks the icon when a value is first
            // shown.
            powerLabel = UIRect.Create<UIImageLabel>(transform);
            powerLabel.name = "powerLabel";
            powerLabel.HorizontalAlignment = HorizontalAlignment.Left;
            powerLabel.Label.Font = Fonts.DriveMonoExtraBold;
            powerLabel.Label.Color = Colors.White;
            powerLabel.Label.FontSize = 14;
            powerLabel.Image.Size = new Vector2(IconSize, IconSize);

            this.AddComponent<MouseOverPointer>();
        }

        public void SetAvatar(string avatarUrl)
        {
            avatar.Url = avatarUrl;
        }

        public void SetName(string name)
        {
            nameLabel.Text = name;
        }

        public void SetTime(double time)
        {
            timeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
            // TrimSize shrinks the label to fit the new text, and the layout flag makes its
            // position be computed again from that size.
            timeLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetFtp(double ftp)
        {
            // The icon is reloaded on each call because the same label also serves SetPower with a
            // different icon.
            powerLabel.Image.Sprite = Resources.Load<Sprite>(IconFtp);
            powerLabel.Text = Units.FormatPower(ftp, UnitFormat.Style1);
            powerLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetPower(double power)
        {
            powerLabel.Image.Sprite = Resources.Load<Sprite>(IconPower);
            // Power per kilogram is shown with two decimals, so 3.456 becomes "3.46" followed by
            // the formatted unit.
            powerLabel.Text = $"{power:0.00} {UnitFormatter.FormatUnit(Unit.WattPerKg)}";
            powerLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.CenterY = Height / 2;
            avatar.Left = Spacing;

            // The name gets whatever width the avatar, both spacings, the inset and the right
            // column leave over, e.g. 460 - 160 - 40 - 32 - 12 = 216 for a 460-wide row.
            nameLabel.Size = new Vector2(Width - RightColumnWidth - avatar.Width - (Spacing * 2) - Inset, 24);
            nameLabel.CenterY = avatar.CenterY;
            nameLabel.Left = avatar.Right + Spacing;

            // The time label is pinned to the top inset and the power label to the bottom inset,
            // so in an 80-high row the time label's top is at 12 and the power label's bottom is
            // at 68.
            timeLabel.Top = Inset; 
            timeLabel.Left = Width - RightColumnWidth;

            powerLabel.Bottom = Height - Inset; 
            powerLabel.Left = timeLabel.Left;
        }
    }
}
