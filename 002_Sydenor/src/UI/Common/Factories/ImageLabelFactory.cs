/*
 * Creates image labels, an optional sprite beside optional text, in two styles. The three classic
 * overloads all end in the sprite/text/TMP_FontAsset Create. Overloads given a typeface first
 * resolve the font through Fonts.GetFont. The final Create sets text and sprite only when they are
 * not null, styles the inner label through LabelFactory, and then trims the control to its
 * content. Design3.Create follows the same order but styles from a LabelStyle and color, and can
 * override icon size and spacing.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Factories
{
    public static class ImageLabelFactory
    {
        public static UIImageLabel Create(Transform parent, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            // Null sprite and text leave the control's own defaults in place.
            return Create(parent, null, null, fontSize, typeFace);
        }

        public static UIImageLabel Create(Transform parent, int fontSize, TMP_FontAsset font)
        {
            return Create(parent, null, null, fontSize, font);
        }
        
        public static UIImageLabel Create(Transform parent, Sprite sprite, string text, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            var font = Fonts.GetFont(fontSize, typeFace);
            return Create(parent, sprite, text, fontSize, font);
        }

        public static UIImageLabel Create(Transform parent, Sprite sprite, string text, int fontSize, TMP_FontAsset font)
        {
            var label = UIRect.Create<UIImageLabel>(parent, null);

            if (text != null)
            {
                label.Text = text;
            }
            
            if (sprite != null)
            {
                label.Sprite = sprite;
            }
            
            // LabelFactory.SetStyle also resets the inner label's color to
            // LabelFactory.DefaultColor.
            LabelFactory.SetStyle(label.Label, fontSize, font);
            // TrimSize comes after styling so the size reflects the final font and font size.
            label.TrimSize();

            return label;
        }

        public static class Design3
        {
            /// <summary>
            /// Any iconSize of zero or below, including the default of -1, keeps the sprite's own
            /// image size. The size only applies when a sprite is given. iconSpacing, when given, is
            /// the space between icon and text.
            /// </summary>
            public static UIImageLabel Create(
                Transform parent, 
                string name, 
                LabelStyle style, 
                Sprite sprite, 
                Color color, 
                string text = null, 
                float iconSize = -1,
                float? iconSpacing = null)
            {
                var label = UIRect.Create<UIImageLabel>(parent, name);
                // A null iconSpacing writes the current Space back, which leaves it unchanged.
                label.Space = iconSpacing ?? label.Space;

                if (text != null)
                {
                    label.Text = text;
                }

                if (sprite != null)
                {
                    label.Sprite = sprite;

                    if (iconSize > 0)
                    {
                        // The icon is made square, for example an iconSize of 24 gives 24 by 24.
                        label.Image.Size = Vector2.one * iconSize;
                    }
                }
                
                LabelFactory.Design3.Style(label.Label, style, color);
                // The trim comes last so it covers the sprite size and the styled text.
                label.TrimSize();

                return label;
            }
        }
    }
}
