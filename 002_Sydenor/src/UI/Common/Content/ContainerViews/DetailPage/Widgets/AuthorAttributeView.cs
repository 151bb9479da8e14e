/*
 * Shows a "by" label followed by a pill-shaped button that holds the author's avatar, the name
 * and, when a click action is set, a chevron icon. Initialize builds the children and a
 * non-interactable Button on the pill. SetData fills in the avatar and name, and SetClickAction
 * enables or disables the button. After either call, TrimSize recomputes the view's own width from
 * the children's text sizes, and LayoutChildren lines the children up left to right along the
 * label's vertical center.
 */
using System;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets
{
    public class AuthorAttributeView : UIView
    {
        private const string PlaceholderIconPath = "Images/avatar-placeholder";
        private const string ButtonIconPath = "Images/Workouts/Icons/icon-chevron";
        
        private const float ImageSize = 48;

        /// <summary>
        /// Loaded once, on the first Initialize, and shared by all instances.
        /// </summary>
        private static Texture2D avatarPlaceholder;
        
        private UILabel byLabel;
        private UIView buttonBorder;

        private UICachedRawImageView avatarImage;
        private UILabel username;
        private UIImage buttonIcon;
            
        private Button buttonComponent;
        private Action onClick;

        /// <summary>
        /// Null while the button is disabled, so callers get a button reference only when it
        /// responds to clicks.
        /// </summary>
        public Button ButtonComponent => buttonComponent.interactable ? buttonComponent : null;
        
        public bool Interactable => buttonComponent.interactable;

        public void SetData(CreatedByViewModel data)
        {
            if (data == null)
            {
                // Null data is rejected with an exception here, while SetClickAction accepts null
                // to clear the action.
                throw new ArgumentNullException("data");
            }
            
            avatarImage.Url = data.ProfileImageUrl;
            username.Text = data.UserName;

            // Layout runs at once here because the name width changes both the view's width and
            // the child positions.
            TrimSize();
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// A null action disables the button, hides the chevron and clears the pill background. A
        /// non-null action does the opposite. The handler is read at click time through the onClick
        /// field, so a new action replaces the old one without adding listeners.
        /// </summary>
        public void SetClickAction(Action action)
        {
            onClick = action;

            bool hasAction = action != null;

            buttonBorder.BackgroundColor = hasAction ? Colors.Design3.Background.Canvas : Colors.Clear;
            buttonComponent.interactable = hasAction;
            buttonIcon.Active = hasAction;

            buttonBorder.AddComponent<MouseOverPointer>();
            
            TrimSize();
            NeedsLayoutChildren = true;
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            if (avatarPlaceholder == null)
            {
                avatarPlaceholder = Resources.Load<Texture2D>(PlaceholderIconPath);
            }

            byLabel = LabelFactory.Design3.Create(transform, "byLabel", LabelStyles.Uppercase16Bold, Colors.Design3.Text.Muted, I18n.Get("DetailScreenAuthorAttributeBy").ToUpper());
            
            buttonBorder = UIRect.Create<UIView>(transform, "buttonBorder");
            buttonBorder.BackgroundColor = Colors.Clear;
            buttonBorder.Height = 64;
            buttonBorder.SetCornerRadius(32);
            
            buttonComponent = buttonBorder.AddComponent<Button>();
            buttonComponent.interactable = false;
            
            // The listener is added only once and forwards to whatever action is stored when the
            // click happens.
            buttonComponent.onClick.AddListener(() =>
            {
                onClick?.Invoke();
            });

            avatarImage = UIRect.Create<UICachedRawImageView>(buttonBorder.transform, "avatarImage");
            avatarImage.Size = new Vector2(ImageSize, ImageSize);
            avatarImage.MaskChildren = true;
            avatarImage.SetCornerRadius(24);
            avatarImage.Texture = avatarPlaceholder;

            username = LabelFactory.Design3.Create(buttonBorder.transform, "username", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            
            buttonIcon = UIRect.Create<UIImage>(buttonBorder.transform, "buttonIcon");
            buttonIcon.Size = new Vector2(32, 32);
            buttonIcon.Sprite = Resources.Load<Sprite>(ButtonIconPath);
            buttonIcon.Active = false;

            TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            byLabel.TrimSize();
            byLabel.Left = 0;
            byLabel.CenterY = Height / 2;

            // The 12 gap plus the avatar's offset of 8 inside the pill matches the 20 that
            // TrimSize reserves after the label.
            buttonBorder.Left = byLabel.Right + 12;
            buttonBorder.Top = 0;
            buttonBorder.Width = Width - buttonBorder.Left;
            
            avatarImage.Left = 8;
            avatarImage.CenterY = byLabel.CenterY;
            
            username.TrimSize();
            username.Left = avatarImage.Right + 8; 
            username.CenterY = byLabel.CenterY;

            buttonIcon.Left = username.Right + 8;
            buttonIcon.CenterY = byLabel.CenterY;
        }

        /// <summary>
        /// Example: a 40-wide label and a 100-wide name give 40 + 20 + 48 + 8 + 100 + 16 = 232.
        /// With the 32-wide chevron active, the width grows by 40 to 272. Height is fixed at 64,
        /// matching the pill.
        /// </summary>
        private void TrimSize()
        {
            Height = 64;
            Width = byLabel.GetTrimmedSize().x + 20 + ImageSize + 8 + username.GetTrimmedSize().x + 16;

            if (buttonIcon.Active)
            {
                Width += buttonIcon.Width + 8;
            }
        }
    }
}
