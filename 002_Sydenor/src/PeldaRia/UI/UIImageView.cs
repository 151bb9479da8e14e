using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view holding one image that fills it within the insets.
    /// </summary>
    public class UIImageView : UIView
    {
        private UIImage image;

        public UIImage Image => image != null ? image : image = Create<UIImage>(transform, "image");

        public Sprite Sprite
        {
            get => Image.Sprite;
            set => Image.Sprite = value;
        }

        public Color Color
        {
            get => Image.Color;
            set => Image.Color = value;
        }

        public Insets Insets { get; set; }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Image.Position = new Vector2(Insets.left, Insets.top);
            Image.Size = new Vector2(Width - Insets.leftRight, Height - Insets.topBottom);
        }
    }
}
