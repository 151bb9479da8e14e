/*
 * Draws a round avatar: this view's background color acts as the border, and a masked inner image
 * sits inset by the border width on each side. Initialize sets the default size, border and
 * placeholder color, then creates the inner cached image. Url and SetResourceIcon both fill that
 * image, one from a URL and the other from a loaded resource texture. Changing BorderWidth flags a
 * relayout, and LayoutChildren then resizes and centers the image. Pointer enter and exit swap the
 * border to the mouse-over color and back, but only while AllowsMouseOver is set.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Views;
using UnityEngine;
using UnityEngine.EventSystems;
using Color = UnityEngine.Color;

namespace Sydenor.UI.Common.Avatar
{
    public class AvatarView : UIView, IPointerEnterHandler, IPointerExitHandler
    {
        public enum IconType
        {
            Url,
            Ghost,
            StravaKom,
            StravaQom,
            StravaPr,
            AIBuddy,
        }

        public static readonly Color PlaceholderBorderColor = new Color(0.329f, 0.353f, 0.396f);
        private static readonly Color MouseOverBorderColor = Colors.Yellow;

        private const string GhostIconPath = "Images/avatarGhost";
        private const float DefaultAvatarSize = 92.0f;
        private const float DefaultBorderWidth = 4.0f;

        /// <summary>
        /// Inner image that shows the avatar; it is sized in LayoutChildren to leave a ring of
        /// background showing as the border.
        /// </summary>
        private UICachedRawImageView avatarImageView;

        private float borderWidth;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(DefaultAvatarSize, DefaultAvatarSize);

            BorderWidth = DefaultBorderWidth;
            BorderColor = PlaceholderBorderColor;

            avatarImageView = UIRect.Create<UICachedRawImageView>(transform, "avatarImageView");
            avatarImageView.MaskChildren = true;
        }

        public string Url
        {
            get => avatarImageView.Url;
            set
            {
                avatarImageView.Url = value;
                // Clearing the URL, or setting one whose image is not loaded yet, puts the
                // placeholder texture in the image.
                if (value == null || !avatarImageView.IsLoaded)
                    avatarImageView.Texture = Resources.Load<Texture>("Images/avatar-placeholder");
            }
        }

        public float BorderWidth
        {
            get => borderWidth;
            set
            {
                borderWidth = value;
                NeedsLayoutChildren = true;
            }
        }

        public Color BorderColor
        {
            get => BackgroundColor;
            set => BackgroundColor = value;
        }

        public bool AllowsMouseOver { get; set; }
        /// <summary>
        /// Color saved on pointer enter so pointer exit can restore it; null when no enter is
        /// pending.
        /// </summary>
        private Color? lastBackgroundColor = null;
        private IconType iconType = IconType.Url;

        public void SetResourceIcon(IconType type)
        {
            // Repeating the current type returns early. Since iconType starts as Url, a first call
            // with Url changes nothing.
            if (iconType == type)
            {
                return;
            }
            iconType = type;
            // Only Ghost has its own resource; every other type, Url included, loads the
            // placeholder.
            var url = type == IconType.Ghost
                ? GhostIconPath
                : "Images/avatar-placeholder";
            avatarImageView.Texture = Resources.Load<Texture>(url);
            avatarImageView.Url = null;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With the defaults, 92 - 2 × 4 gives an 84 × 84 image centered at (46, 46).
            avatarImageView.Width = Width - 2f * BorderWidth;
            avatarImageView.Height = Height - 2f * BorderWidth;
            avatarImageView.Center = Size / 2f;

            // Both the image and this view get the largest possible corner radius, so they are
            // rounded to match.
            avatarImageView.SetCornerRadius(float.MaxValue);
            SetCornerRadius(float.MaxValue);
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (AllowsMouseOver)
            {
                lastBackgroundColor = BackgroundColor;
                BackgroundColor = MouseOverBorderColor;
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (AllowsMouseOver)
            {
                // The null check covers an exit with no matching enter, such as AllowsMouseOver
                // being turned on while the pointer is already inside.
                if (lastBackgroundColor != null)
                {
                    BackgroundColor = (Color) lastBackgroundColor;
                }
                lastBackgroundColor = null;
            }
        }
    }
}
