/*
 * Shared base for friend tiles: builds the avatar, career badge, name label and online-state
 * indicator and label, then fills them from a friend's data. Set reads the friend record from the
 * container, points the tile at that friend's detail screen, and copies name, avatar, badge and
 * online-state text and colour into the views. Subclasses supply the avatar size and name-label
 * limits through three abstract getters. They place the views in their own LayoutChildren after
 * calling this one, which only sizes the labels.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Content.Container;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using PeldaRia.Logging;
using PeldaRia.Utils.Units;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Friend.Tiles
{
    public abstract class BaseFriendTileView : BaseTileView, ISettableTile<FriendTileContainer>
    {
        protected const int OnlineStateIndicatorSize = 16;
        
        private const int CareerImageSize = 48;
        
        protected AvatarView avatarImage;
        protected UICachedRawImageView careerLevelImage;
        protected UILabel nameLabel;
        protected UIView onlineStateIndicator;
        protected UILabel onlineStateLabel;

        public new FriendTileContainer Data
        {
            // Returns null when the stored data is not a FriendTileContainer, since it casts with
            // as.
            get => base.Data as FriendTileContainer;
            set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            backgroundImage.Active = false;
            
            avatarImage = avatarImage.Create(transform, "avatarImage");
            avatarImage.BorderWidth = 0;
            // The size comes from the subclass getter, for example 96 for offline tiles and 128
            // for online ones.
            avatarImage.Size = new Vector2(GetAvatarSize(), GetAvatarSize());

            careerLevelImage = careerLevelImage.Create(transform, "careerLevelImage");
            careerLevelImage.Size = new Vector2(CareerImageSize, CareerImageSize);

            nameLabel = LabelFactory.Design3.Create(transform,
                "nameLabel",
                LabelStyles.Display40,
                Colors.Design3.Text.Default);
            nameLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;

            onlineStateIndicator = onlineStateIndicator.Create(transform, "onlineStateIndicator");
            onlineStateIndicator.MaskChildren = true;
            onlineStateIndicator.Size = new Vector2(OnlineStateIndicatorSize, OnlineStateIndicatorSize);
            // A corner radius of half the size turns the 16-unit square into a circle of radius 8.
            onlineStateIndicator.SetCornerRadius(OnlineStateIndicatorSize / 2f);
            onlineStateIndicator.BackgroundColor = Colors.Design3.Icon.Warning;

            // Starts with the offline text and warning colour until Set supplies the real state.
            onlineStateLabel = LabelFactory.Design3.Create(transform,
                "onlineStateLabel",
                LabelStyles.Text20,
                Colors.Design3.Text.Warning,
                I18n.Get("FriendOnlineStateOffline"));
        }

        public virtual void Set(FriendTileContainer dataContainer, UnitSystem unitSystem)
        {
            var friend = dataContainer.Data.Data;

            // Builds the same address type that FriendDetailOverlayScreen.SetAddress requires,
            // keyed by the friend's uid.
            SetDetailPageAddress(new FriendDetailScreenAddress(friend.FirebaseUid));
            
            nameLabel.Text = friend.UserName;

            avatarImage.Url = friend.AvatarUrl;
            
            careerLevelImage.Url = friend.CareerLevel.BadgeUrl;

            onlineStateLabel.Text = friend.OnlineState.State.GetOnlineStateText();
            onlineStateLabel.Color = friend.OnlineState.State.GetOnlineStateColor();
            onlineStateIndicator.BackgroundColor = friend.OnlineState.State.GetOnlineStateColor();

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The name is trimmed to the subclass width and then clipped to the subclass height.
            // On an offline tile a 90-high name is cut to 64, and the ellipsis overflow set in
            // Initialize marks the cut.
            nameLabel.TrimSize(GetNameLabelMaxWidth());
            
            if (nameLabel.Height > GetNameLabelMaxHeight())
            {
                nameLabel.Height = GetNameLabelMaxHeight();
            }
            
            onlineStateLabel.TrimSize();
        }

        protected abstract int GetAvatarSize();

        protected abstract int GetNameLabelMaxHeight();

        protected abstract int GetNameLabelMaxWidth();
    }
}
