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
                Image.Color = tinted ? value : Color.white;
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
                Image.Color = tinted ? color : Color.white;
            }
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
