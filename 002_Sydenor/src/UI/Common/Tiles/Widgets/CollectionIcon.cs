/*
 * Holds two overlapping icon images: a local sprite and a remotely loaded cached image. Starting
 * from both hidden, its own methods keep at most one of them active. SetIcon with a sprite shows
 * the sprite at once. SetIcon with a URL hides the remote image and assigns the URL, and the
 * Loaded handler later swaps the remote image in for the sprite.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class CollectionIcon : UIRect
    {
        private UIImage icon;
        private UICachedRawImageView iconSpecific;

        public Color Color
        {
            get => icon.Color;
            set
            {
                icon.Color = value;
                iconSpecific.Color = value;
            }
        }

        public void SetIcon(Sprite sprite)
        {
            if (sprite == null)
            {
                return;
            }

            // The remote image is cleared and hidden, so only the sprite is visible.
            iconSpecific.Url = null;
            iconSpecific.Active = false;

            icon.Active = true;
            icon.Sprite = sprite;
        }

        public void SetIcon(string url)
        {
            // Any sprite already shown stays visible until the new image raises Loaded.
            iconSpecific.Url = null;
            iconSpecific.Active = false;
            iconSpecific.Url = url;
        }

        protected override void Initialize()
        {
            base.Initialize();

            icon = Create<UIImage>(transform, nameof(icon));
            icon.Active = false;
            iconSpecific = Create<UICachedRawImageView>(transform, nameof(iconSpecific));
            iconSpecific.Active = false;

            iconSpecific.Loaded += () =>
            {
                icon.Active = false;
                iconSpecific.Active = true;
            };
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Both images are square, sized to the shorter side and centred. E.g. a 60x40 icon
            // gives 40x40 images centred at (30, 20).
            var size = Mathf.Min(Width, Height);
            iconSpecific.Size = icon.Size = new Vector2(size, size);
            icon.Center = iconSpecific.Center = Size / 2;
        }
    }
}
