/*
 * Places an optional image and a label in one row inside Insets, aligned left, centre or right.
 * Both children are created on first use, and the image takes part only while it is active, which
 * the Sprite setter ties to having a sprite. TrimWidth and TrimSize shrink the view to its
 * content, the second also fixing the height and laying out at once. LayoutChildren reads the
 * children's current sizes and never resizes the image.
 */
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// An image beside a label, on one row within the insets.
    /// </summary>
    public class UIImageLabel : UIView
    {
        private UIImage image;
        private UILabel label;

        public UIImage Image => image != null ? image : image = Create<UIImage>(transform, "image");

        public UILabel Label => label != null ? label : label = Create<UILabel>(transform, "label");

        public Sprite Sprite
        {
            get => Image.Sprite;
            set
            {
                Image.Sprite = value;
                // A null sprite hides the image, so the row then holds only the label and no
                // Space.
                Image.Active = value != null;
                NeedsLayoutChildren = true;
            }
        }

        public string Text
        {
            get => Label.Text;
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public float Space { get; set; } = 8;

        public Insets Insets { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Left;

        public void TrimWidth()
        {
            Label.TrimSize();
            // Sums the horizontal insets, the image plus Space when it is shown and the trimmed
            // label, leaving the height as it is.
            Width = Insets.leftRight + (Image.Active ? Image.Width + Space : 0) + Label.Width;
        }

        public override void TrimSize()
        {
            Label.TrimSize();
            var imageWidth = Image.Active ? Image.Width + Space : 0;
            // The height fits the taller of the label and the shown image, plus the vertical
            // insets.
            Size = new Vector2(Insets.leftRight + imageWidth + Label.Width, Insets.topBottom + Mathf.Max(Label.Height, Image.Active ? Image.Height : 0));
            // Lays out right away so the children match the new size without waiting for a layout
            // pass.
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var imageWidth = Image.Active ? Image.Width + Space : 0;
            var contentWidth = imageWidth + Label.Width;
            var free = Width - Insets.leftRight - contentWidth;
            // Free space decides the start, for example Width 200, insets 10 and 10, a 24-wide
            // image, Space 8 and a 50-wide label leave 98 free, so x is 10 for left, 59 for centre
            // and 108 for right.
            var x = Insets.left + (HorizontalAlignment == HorizontalAlignment.Center ? free / 2 : HorizontalAlignment == HorizontalAlignment.Right ? free : 0);
            // Both children are centred vertically within the area inside the insets.
            var centerY = Insets.top + (Height - Insets.topBottom) / 2;
            Image.Left = x;
            Image.CenterY = centerY;
            Label.Left = x + imageWidth;
            Label.CenterY = centerY;
        }
    }
}
