using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view holding one texture that fills it.
    /// </summary>
    public class UIRawImageView : UIView
    {
        private UIRawImage rawImage;

        public UIRawImage RawImage => rawImage != null ? rawImage : rawImage = Create<UIRawImage>(transform, "rawImage");

        public Texture Texture
        {
            get => RawImage.Texture;
            set => RawImage.Texture = value;
        }

        public Rect UvRect
        {
            get => RawImage.UvRect;
            set => RawImage.UvRect = value;
        }

        private Color color = Color.white;
        private bool tinted = true;

        /// <summary>
        /// Multiplies the image while Tinted is on; kept for later when it is off.
        /// </summary>
        public virtual Color Color
        {
            get => color;
            set
            {
                color = value;
                RawImage.Color = tinted ? value : Color.white;
            }
        }

        /// <summary>
        /// Off draws the image in its own colours.
        /// </summary>
        public virtual bool Tinted
        {
            get => tinted;
            set
            {
                tinted = value;
                RawImage.Color = tinted ? color : Color.white;
            }
        }

        public override void TrimSize()
        {
            if (Texture != null)
            {
                Size = new Vector2(Texture.width, Texture.height);
            }
        }

        /// <summary>
        /// Sizes the view to the texture's aspect within the bounds: with trimHeight the width is
        /// the maximum and the height follows (up to its maximum), else the other way round.
        /// Without a texture the view takes the whole bounds.
        /// </summary>
        public void TrimSize(float maxWidth, float maxHeight, bool trimHeight)
        {
            if (Texture == null || Texture.width <= 0 || Texture.height <= 0)
            {
                Size = new Vector2(maxWidth, maxHeight);
                return;
            }

            float aspect = Texture.width / (float)Texture.height;
            Size = trimHeight
                ? new Vector2(maxWidth, Mathf.Min(maxHeight, maxWidth / aspect))
                : new Vector2(Mathf.Min(maxWidth, maxHeight * aspect), maxHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            RawImage.Position = Vector2.zero;
            RawImage.Size = Size;
        }
    }
}
