/*
 * Adds a sliced border image as a child of a UIButton. The border is created the first time Border
 * or BorderColor is read or BorderSize is set. Setting BorderSize rebuilds the border sprite from
 * the button's corner radii. Once the border exists, each layout pass stretches it over the whole
 * button.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UIButtonWithBorder : UIButton
    {
        UIImage border;
        int borderWidth = 2;

        public UIImage Border
        {
            get
            {
                if (border != null) return border;
                // The border is created only when first needed, so HasBorder stays false and
                // LayoutChildren skips it until then.
                border = UIRect.Create<UIImage>(transform, "border");
                border.ImageComponent.type = UnityEngine.UI.Image.Type.Sliced;
                return border;
            }
        }

        public int BorderSize
        {
            get { return borderWidth; }
            set
            {
                borderWidth = value;
                CreateBorder();
            }
        }

        public Color BorderColor
        {
            get { return Border.Color; }
            set { Border.Color = value; }
        }

        protected bool HasBorder => border != null;

        void CreateBorder()
        {
            var sign = new Vector4(
                Math.Sign(CornerRadius.x),
                Math.Sign(CornerRadius.y),
                Math.Sign(CornerRadius.z),
                Math.Sign(CornerRadius.w));

            // Each nonzero radius moves outward by half the border width in its own sign's
            // direction, and zero radii stay zero. For example, radius 8 with width 2 gives 9.
            var innerRadius = CornerRadius + sign * BorderSize * 0.5f; 
            Border.Sprite = UIUtils.CreateSprite(innerRadius, BorderSize);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (!HasBorder)
                return;

            Border.Size = Size;
            Border.Position = Vector2.zero;
        }
    }
}
