/*
 * Creates and styles text labels. In the classic path, overloads given a typeface resolve a font
 * with Fonts.GetFont. They all end in Create(parent, text, fontSize, font), which sets the text,
 * styles, centers and trims the label. SetStyle always resets the color to DefaultColor, so any
 * other color must be assigned afterwards. The Design3 path styles from a LabelStyle: font, size,
 * font style, alignment, character spacing and an optional color. It also builds image labels
 * whose icon can come from a Resources path.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using TMPro;
using Colors = Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Common.Factories
{
    public static class LabelFactory
    {
        public static readonly Color DefaultColor = Colors.White;
        public const FontStyles DefaultFontStyle = FontStyles.Normal;

        public static UILabel Create(Transform parent, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            return Create(parent, null, fontSize, typeFace);
        }

        public static UILabel Create(Transform parent, int fontSize, TMP_FontAsset font)
        {
            return Create(parent, null, fontSize, font);
        }

        public static UILabel Create(Transform parent, string text, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            var font = Fonts.GetFont(fontSize, typeFace);
            return Create(parent, text, fontSize, font);
        }

        public static UILabel Create(Transform parent, string text, int fontSize, TMP_FontAsset font)
        {
            var label = UIRect.Create<UILabel>(parent, null);

            // Null text leaves the label's existing text untouched.
            if (text != null)
            {
                label.Text = text;
            }

            label.Color = DefaultColor;

            SetStyle(label, fontSize, font);

            // Centering and trimming come after styling so the trimmed size uses the final font.
            label.Alignment = TextAnchor.MiddleCenter;
            label.TrimSize();

            return label;
        }

        public static void SetStyle(UILabel label, 
            int fontSize = 16, 
            FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            
            var font = Fonts.GetFont(fontSize, typeFace);
            SetStyle(label, fontSize, font);
        }

        public static void SetStyle(UILabel label, 
            int fontSize, 
            TMP_FontAsset font)
        {
            // Every call resets the color, so callers that want another color must set it after
            // this. The dropdown and input field factories do so.
            label.Color = DefaultColor;
            label.Font = font;
            label.FontSize = fontSize;
            label.FontStyle = DefaultFontStyle;
        }
        
        public static class Design3
        {
            /// <summary>
            /// Without a color, labels get the Design3 default text color.
            /// </summary>
            public static UILabel Create(Transform parent, string name, LabelStyle style, string text = null) =>
                Create(parent, name, style, Consts.Colors.Design3.Text.Default, text);

            public static UILabel Create(Transform parent, string name, 
                LabelStyle style, Color color, string text = null)
            {
                var label = UIRect.Create<UILabel>(parent, name);
                // Unlike the classic Create, the text is assigned even when null.
                label.Text = text;
                Style(label, style, color);
                label.TrimSize();
                return label;
            }
            
            public static UIImageLabel CreateImageLabel(Transform parent, string name, 
                LabelStyle style, Color color, string text = null, string iconUrl = null)
            {
                // iconUrl is a Resources path. A null path, or one with no sprite, gives a null
                // sprite, so no icon is set.
                return CreateImageLabel(parent, name, style, color, text, iconUrl != null ? Resources.Load<Sprite>(iconUrl) : null);
            }

            public static UIImageLabel CreateImageLabel(Transform parent, string name, 
                LabelStyle style, Color color, string text = null, Sprite iconSprite = null, Vector2 iconSize = default)
            {
                var label = UIRect.Create<UIImageLabel>(parent, name);
                label.Text = text;
                if (iconSprite != null)
                {
                    label.Sprite = iconSprite;
                    // A zero iconSize uses half the sprite's native size. For example, a 64 by 64
                    // sprite shows at 32 by 32.
                    label.Image.Size = iconSize != Vector2.zero ? iconSize : label.Image.NativeSize / 2;
                }
                // This resolves to the UIImageLabel overload of Style, which also trims the label.
                Style(label, style, color);
                return label;
            }

            public static void Style(UIImageLabel label, 
                LabelStyle style, Color? color = null)
            {
                Style(label.Label, style, color);
                // The inner label is trimmed before the composite, so the outer TrimSize works
                // from the text's new size.
                label.Label.TrimSize();
                label.TrimSize();
            }

            public static void Style(UILabel label, 
                LabelStyle style, Color? color = null)
            {
                label.Font = style.Font;
                label.FontSize = style.FontSize;
                label.FontStyle = style.FontStyle;
                label.Alignment = style.Alignment;
                // The style's spacing is divided by the font size and multiplied by 100 to convert
                // it into TextMeshPro's size-relative units. FontSize has just been set from the
                // style. For example, a CharacterSpacing of 20 at FontSize 10 gives 20 / 10 * 100
                // = 200.
                label.TextComponent.characterSpacing = style.CharacterSpacing / label.FontSize * 100;

                // A null color keeps whatever color the label already has.
                if (color.HasValue)
                {
                    label.Color = color.Value;
                }
            }
        }
    }
}
