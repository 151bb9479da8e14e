/*
 * Menu button that shows the user's avatar in place of an icon, with the label below it and a
 * circular selection ring behind it. Initialize sets the address to the user profile screen and
 * creates the 72-unit avatar and the selection view. Set later replaces the image URL and the
 * address. Layout follows ContentMenuButton: below PreferredHeight 114, for example at
 * CompactHeight 80, the label hides and the avatar is centered; otherwise the avatar and label
 * stack around the center. Selection toggles only the ring and the label color, and hover coloring
 * comes from the base class.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Responsive;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.ContentMenu.Buttons
{
    public class UserMenuButton : BaseContentMenuButton, ISupportCompactHeight
    {
        private const int AvatarSize = 72;
        private const int BorderSize = 6;

        public override float PreferredHeight => 114;
        public AvatarView AvatarImageView { get; private set; }
        public float CompactHeight => 80;

        public override UIView NavigationTarget => AvatarImageView;

        protected override void Initialize()
        {
            base.Initialize();

            // Default target, used until Set supplies another address.
            Address = new BasicScreenAddress(ScreenType.UserProfile);

            AvatarImageView = UIView.Create<AvatarView>(transform, "AvatarImageView");
            AvatarImageView.BorderWidth = 0;
            AvatarImageView.Size = new Vector2(AvatarSize, AvatarSize);

            // Created after the avatar, but SetAsFirstSibling in CreateSelectionView keeps it
            // drawn behind the avatar.
            SelectionView = CreateSelectionView();

            Label.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
        }

        /// <summary>
        /// data must be non-null, since its image URL is read directly.
        /// </summary>
        public void Set(IUserProfile data, IScreenAddress address)
        {
            AvatarImageView.Url = data.ProfileImageUrl;
            Address = address;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            AvatarImageView.Size = Vector2.one * AvatarSize;

            if (label != null)
            {
                label.Active = Height >= PreferredHeight;
            }

            if (label == null || !label.Active)
            {
                AvatarImageView.Center = Size * 0.5f;
            }
            else
            {
                // Example at height 114 with a 24-tall label: the content is 24+72+8 = 104, the
                // avatar top is (114-104)/2 = 5 and the label top is 5+72+8 = 85.
                var contentHeight = Label.Height + AvatarImageView.Height + 8;
                AvatarImageView.Top = (Height - contentHeight) * 0.5f;
                Label.Top = AvatarImageView.Bottom + 8;

                Label.TrimWidth();
                Label.Width = Mathf.Min(label.Width, Width);

                AvatarImageView.CenterX = Label.CenterX = Width * 0.5f;
            }

            SelectionView.Center = AvatarImageView.Center;
        }

        protected override void SelectionChanged()
        {
            base.SelectionChanged();

            SelectionView.Active = Selected;
            
            if(HasLabel)
            {
               Label.Color = Selected ? SelectTextColor : DefaultTextColor;
            }
        }

        protected virtual UIView CreateSelectionView()
        {
            var selectionView = UIView.Create<UIView>(transform, "selectionView");
            // 78x78 circle, 6 units wider than the avatar, so a 3-unit ring shows on each side.
            selectionView.Size = new Vector2(AvatarSize + BorderSize, AvatarSize + BorderSize);
            selectionView.BackgroundColor = SelectBackgroundColor;
            selectionView.SetCornerRadius(float.MaxValue);
            selectionView.Active = false;
            selectionView.SetAsFirstSibling();
            return selectionView;
        }
    }
}
