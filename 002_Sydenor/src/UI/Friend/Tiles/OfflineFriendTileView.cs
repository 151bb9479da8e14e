/*
 * Lays out a compact friend tile horizontally: the avatar sits on the left, and the name and
 * online-state row are stacked to its right and centred vertically as one block.
 */
using Sydenor.Backend.Friend.Content.Container;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Friend.Tiles
{
    public class OfflineFriendTileView : BaseFriendTileView
    {
        private const int AvatarSize = 96;
        private const int NameLabelMaxHeight = 64;
        private const int NameLabelMaxWidth = 232;

        public new FriendTileContainer Data
        {
            get => base.Data;
            set => base.Data = value;
        }

        protected override int GetAvatarSize()
        {
            return AvatarSize;
        }

        protected override int GetNameLabelMaxHeight()
        {
            return NameLabelMaxHeight;
        }

        protected override int GetNameLabelMaxWidth()
        {
            return NameLabelMaxWidth;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Restyles the name label that the base class creates, so it must follow
            // base.Initialize.
            LabelFactory.Design3.Style(nameLabel, LabelStyles.Display32, Colors.Design3.Text.Muted);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            avatarImage.Left = 24;
            avatarImage.CenterY = Height / 2f;

            careerLevelImage.Bottom = avatarImage.Bottom;
            // Puts the 48-unit badge at 60 to 108 across the 96-unit avatar, overlapping its
            // bottom-right corner and extending 12 past it.
            careerLevelImage.Left = avatarImage.Left + 60;
            
            // Height of the name-plus-state block. With a 120-high tile, a 40-high name and a
            // 24-high state label it is 72, so the name top is 24.
            var offsetTotal = nameLabel.Height + onlineStateLabel.Height + 8;
            
            nameLabel.Left = avatarImage.Right + 32;
            nameLabel.Top = (Height - offsetTotal) / 2;
            
            onlineStateIndicator.Left = nameLabel.Left;
            onlineStateIndicator.Top = nameLabel.Bottom + 15;
            
            onlineStateLabel.Left = onlineStateIndicator.Right + 8;
            onlineStateLabel.CenterY = onlineStateIndicator.CenterY;
        }
    }
}
