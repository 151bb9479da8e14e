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

        public Color Color
        {
            get => RawImage.Color;
            set => RawImage.Color = value;
        }

        public override void TrimSize()
        {
            if (Texture != null)
            {
                Size = new Vector2(Texture.width, Texture.height);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            RawImage.Position = Vector2.zero;
            RawImage.Size = Size;
        }
    }
}
