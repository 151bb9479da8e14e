/*
 * A single line of icon plus text used as a header attribute. The icon sits at the left edge and
 * the label starts after it, both centered vertically.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets
{
    public class DetailHeaderAttributeView : UIView
    {
        private const float IconSize = 32;
        private const float Spacing = 16;

        public const float DefaultHeight = 34;

        protected UIImage icon;
        protected UILabel label;

        protected override void Initialize()
        {
            base.Initialize();

            Height = DefaultHeight;

            icon = UIRect.Create<UIImage>(transform);
            icon.name = "icon";
            label = Factories.LabelFactory.Create(transform, 28, Consts.Fonts.Design3.HeadingPro.DoubleBold600);
            label.name = "label";

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Sets the icon and text color without touching the text or requesting layout.
        /// </summary>
        public void EarlySet(string iconPath, Color textColor)
        {
            icon.Sprite = Resources.Load<Sprite>(iconPath);
            label.Color = textColor;
        }

        public void Set(string text)
        {
            label.Text = text;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Loads the sprite from Resources, then sets the text and flags layout.
        /// </summary>
        public void Set(string text, string iconPath)
        {
            icon.Sprite = Resources.Load<Sprite>(iconPath);
            Set(text);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            icon.Size = new Vector2(IconSize, IconSize);
            label.TrimSize();

            icon.Left = 0;
            icon.CenterY = Height / 2;
            // 48 is the 32 icon width plus the 16 spacing, the same sum that TrimWidth adds to the
            // label width.
            label.Left = 48;
            label.CenterY = Height / 2;
        }

        /// <summary>
        /// Fits the width to the content: a 120-wide label gives 120 + 16 + 32 = 168.
        /// </summary>
        public void TrimWidth()
        {
            label.TrimSize();
            var width = label.Width + Spacing + IconSize;
            Width = width;
       
            NeedsLayoutChildren = true;
        }
    }
}
