/*
 * Lays out a large friend tile vertically: a centred avatar, then the name, the online-state row
 * and, at the bottom, a preview strip. Set first lets the base fill the shared views, then chooses
 * the strip's content from the online state. An event or training shows that entity's image and
 * title, and any other state shows a single text label. LayoutChildren reads which preview views
 * are active, so it relies on Set having run first to place the strip correctly.
 */
using Sydenor.Backend.Friend.Content.Container;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.Utils.Units;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Friend.Tiles
{
    public class OnlineFriendTileView : BaseFriendTileView
    {
        private const int AvatarSize = 128;
        private const int NameLabelMaxHeight = 78;
        private const int NameLabelMaxWidth = 360;

        private UIView previewBackground;
        private UICachedImageView previewImage;
        private UILabel previewTitleLabel;
        private UILabel previewNotRidingLabel;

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
            nameLabel.Alignment = TextAnchor.UpperCenter;

            previewBackground = previewBackground.Create(transform, "previewBackground");
            previewBackground.BackgroundColor = Colors.Design3.Background.Default;
            // The 360 by 75 strip holds a 100-wide image at its left and a 220-wide title starting
            // 24 after it, which ends at 344, so both fit inside.
            previewBackground.Size = new Vector2(360, 75);
            
            previewImage = previewImage.Create(previewBackground.transform, "previewImage");
            // The image starts with a placeholder sprite before any preview Url is set.
            previewImage.Sprite = Resources.Load<Sprite>(PlaceholderImagePath);
            previewImage.Size = new Vector2(100, 75);
            previewImage.PreserveAspect = false;

            previewTitleLabel = LabelFactory.Design3.Create(previewBackground.transform,
                "previewTitleLabel",
                LabelStyles.Text20ExtraBold,
                Colors.Design3.Text.Default);
            previewTitleLabel.Size = new Vector2(220, 59);
            previewTitleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            previewTitleLabel.Alignment = TextAnchor.MiddleLeft;

            previewNotRidingLabel = LabelFactory.Design3.Create(previewBackground.transform,
                "previewNotRidingLabel",
                LabelStyles.Text20,
                Colors.Design3.Text.Muted,
                I18n.Get("FriendNotRiding"));
        }

        public override void Set(FriendTileContainer dataContainer, UnitSystem unitSystem)
        {
            base.Set(dataContainer, unitSystem);

            var friend = dataContainer.Data.Data;
            
            if (friend.OnlineState.State == FriendOnlineState.InEvent 
                || friend.OnlineState.State == FriendOnlineState.InTraining)
            {
                previewImage.Active = true;
                previewTitleLabel.Active = true;
                previewNotRidingLabel.Active = false;

                previewImage.Url = friend.OnlineState.EntityImageUrl;
                previewTitleLabel.Text = friend.OnlineState.EntityTitle;
            }
            else
            {
                previewImage.Active = false;
                previewTitleLabel.Active = false;
                previewNotRidingLabel.Active = true;

                // Only the workout state gets its own text; online, offline and any other state
                // fall through to the not-riding text.
                previewNotRidingLabel.Text = friend.OnlineState.State == FriendOnlineState.InWorkout
                    ? I18n.Get("FriendInWorkout")
                    : I18n.Get("FriendNotRiding");
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            avatarImage.CenterX = Width / 2f;
            avatarImage.Top = 24;

            careerLevelImage.Bottom = avatarImage.Bottom;
            // An offset of 92 on the 128-unit avatar puts the 48-unit badge at 92 to 140, hanging
            // 12 past the avatar's right edge, as on the offline tile.
            careerLevelImage.Left = avatarImage.Left + 92;

            nameLabel.CenterX = Width / 2f;
            nameLabel.Top = avatarImage.Bottom + 24;

            // Combined width of indicator, gap and label, used to centre the row. With Width 400
            // and an 80-wide label the total is 104, so the indicator starts at 148 and the label
            // at 172.
            var offsetTotal = onlineStateLabel.Width + OnlineStateIndicatorSize + 8;
            
            onlineStateIndicator.Left = (Width - offsetTotal) / 2;
            onlineStateIndicator.Top = nameLabel.Bottom + 12;
            
            onlineStateLabel.Left = onlineStateIndicator.Right + 8;
            onlineStateLabel.CenterY = onlineStateIndicator.CenterY;
            
            previewBackground.CenterX = Width / 2f;
            previewBackground.Bottom = Height - 24;

            // The branch follows the visibility chosen in Set and places either the image and
            // title or just the text label.
            if (previewImage.Active)
            {
                previewImage.Left = 0;
                previewImage.Top = 0;
            
                previewTitleLabel.Left = previewImage.Right + 24;
                previewTitleLabel.CenterY = previewImage.CenterY;
            }
            else
            {
                previewNotRidingLabel.TrimSize();
                previewNotRidingLabel.CenterY = previewBackground.Height / 2;
                previewNotRidingLabel.Left = 16;
            }
        }
    }
}
