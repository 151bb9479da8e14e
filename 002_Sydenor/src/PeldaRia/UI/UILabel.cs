/*
 * Wraps a TextMeshProUGUI that is found on or added to the same game object, and forwards text,
 * style and alignment settings to it. It estimates the size the text needs so the rect can be
 * trimmed to fit. The estimate does no real text layout: GetTrimmedSize counts characters and
 * lines using fixed fractions of the font size, and the Trim methods write the result into Size,
 * Width or Height. HorizontalOverflow and Alignment keep their own fields and turn into TextMesh
 * Pro's word-wrap and alignment options when set.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect showing text. TrimSize and its kin fit the rect to the text, measured from the font size:
    /// a character takes CharWidth and a line LineHeight of it, and wrapped text breaks between words.
    /// </summary>
    public class UILabel : UIRect
    {
        /// <summary>
        /// The estimated width of one glyph as a fraction of the font size, so at size 20 every
        /// character counts as 11 units.
        /// </summary>
        private const float CharWidth = 0.55f;
        /// <summary>
        /// The line advance as a fraction of the font size, so size 20 gives 24 units per line.
        /// </summary>
        private const float LineHeight = 1.2f;

        private TextMeshProUGUI text;
        private TextAnchor alignment = TextAnchor.UpperLeft;
        private HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Overflow;

        /// <summary>
        /// Created on first use, so any property access makes sure the component exists. A
        /// component already on the object is reused before a new one is added.
        /// </summary>
        public TextMeshProUGUI TextComponent => text != null ? text : text = GetComponent<TextMeshProUGUI>() ?? gameObject.AddComponent<TextMeshProUGUI>();

        public string Text
        {
            get => TextComponent.text ?? string.Empty;
            set => TextComponent.text = value ?? string.Empty;
        }

        public Color Color
        {
            get => TextComponent.color;
            set => TextComponent.color = value;
        }

        public float FontSize
        {
            get => TextComponent.fontSize;
            set => TextComponent.fontSize = value;
        }

        public float FontSizeMin
        {
            get => TextComponent.fontSizeMin;
            set => TextComponent.fontSizeMin = value;
        }

        public float FontSizeMax
        {
            get => TextComponent.fontSizeMax;
            set => TextComponent.fontSizeMax = value;
        }

        public bool EnableAutoSizing
        {
            get => TextComponent.enableAutoSizing;
            set => TextComponent.enableAutoSizing = value;
        }

        public TMP_FontAsset Font
        {
            get => TextComponent.font;
            set => TextComponent.font = value;
        }

        public FontStyles FontStyle
        {
            get => TextComponent.fontStyle;
            set => TextComponent.fontStyle = value;
        }

        public bool RichText
        {
            get => TextComponent.richText;
            set => TextComponent.richText = value;
        }

        public TextOverflowModes OverflowMode
        {
            get => TextComponent.overflowMode;
            set => TextComponent.overflowMode = value;
        }

        public bool EnableWordWrapping
        {
            get => TextComponent.enableWordWrapping;
            set => TextComponent.enableWordWrapping = value;
        }

        public HorizontalWrapMode HorizontalOverflow
        {
            get => horizontalOverflow;
            set
            {
                horizontalOverflow = value;
                // Any mode other than Wrap turns word wrapping off.
                EnableWordWrapping = value == HorizontalWrapMode.Wrap;
            }
        }

        public VerticalWrapMode VerticalOverflow { get; set; } = VerticalWrapMode.Overflow;

        public HorizontalAlignmentOptions HorizontalAlignment
        {
            get => TextComponent.horizontalAlignment;
            set => TextComponent.horizontalAlignment = value;
        }

        public VerticalAlignmentOptions VerticalAlignment
        {
            get => TextComponent.verticalAlignment;
            set => TextComponent.verticalAlignment = value;
        }

        public TextAnchor Alignment
        {
            get => alignment;
            set
            {
                alignment = value;
                // TextAnchor runs row by row, three per row, from UpperLeft (0) to LowerRight (8).
                // The remainder picks the column and the quotient picks the row, so MiddleRight
                // (5) gives column 2, row 1: Right and Middle.
                var column = (int)value % 3;
                var row = (int)value / 3;
                HorizontalAlignment = column == 0 ? HorizontalAlignmentOptions.Left : column == 1 ? HorizontalAlignmentOptions.Center : HorizontalAlignmentOptions.Right;
                VerticalAlignment = row == 0 ? VerticalAlignmentOptions.Top : row == 1 ? VerticalAlignmentOptions.Middle : VerticalAlignmentOptions.Bottom;
            }
        }

        /// <summary>
        /// The size the text needs: on one line, or wrapped to maxWidth when word wrapping is on.
        /// </summary>
        public Vector2 GetTrimmedSize(float maxWidth = float.MaxValue)
        {
            // A font size of zero or less falls back to 16, so the estimate never collapses to
            // zero.
            var size = FontSize > 0 ? FontSize : 16f;
            var charWidth = size * CharWidth;
            var lines = 0;
            var widest = 0f;
            // Carriage returns are dropped so a CRLF break counts once. Every paragraph adds at
            // least one line, so empty text still measures one line high.
            foreach (var paragraph in Text.Replace("\r", string.Empty).Split('\n'))
            {
                if (!EnableWordWrapping || paragraph.Length * charWidth <= maxWidth)
                {
                    lines++;
                    widest = Math.Max(widest, paragraph.Length * charWidth);
                    continue;
                }
                var line = 0;
                // Greedy word packing counted in characters, where each word after the first on a
                // line adds one for the space. At 11 per character with maxWidth 100, "aaaa bbbb
                // cc" reaches 9 characters (99 units, fits). Adding "cc" makes 12 (132 units), so
                // "cc" starts line two.
                foreach (var word in paragraph.Split(' ').Select(w => w.Length))
                {
                    var next = line == 0 ? word : line + 1 + word;
                    // A word longer than maxWidth is never split and makes widest exceed maxWidth;
                    // the Min on return caps it.
                    if (line > 0 && next * charWidth > maxWidth)
                    {
                        lines++;
                        widest = Math.Max(widest, line * charWidth);
                        next = word;
                    }
                    line = next;
                }
                lines++;
                widest = Math.Max(widest, line * charWidth);
            }
            // Width is capped at maxWidth and both sides round up. Height is lines × size ×
            // LineHeight, so 2 lines at size 20 gives 48.
            return new Vector2(Mathf.Ceil(Math.Min(widest, maxWidth)), Mathf.Ceil(Math.Max(lines, 1) * size * LineHeight));
        }

        /// <summary>
        /// Fits the rect to the text; with word wrapping on, within the current width.
        /// </summary>
        public override void TrimSize() => Size = GetTrimmedSize(EnableWordWrapping && Width > 0 ? Width : float.MaxValue);

        /// <summary>
        /// maxWidth also caps the width when word wrapping is off.
        /// </summary>
        public void TrimSize(float maxWidth) => Size = GetTrimmedSize(maxWidth);

        /// <summary>
        /// Measures without a width limit, so the width becomes the widest paragraph; the height is
        /// left as it was.
        /// </summary>
        public void TrimWidth() => Width = GetTrimmedSize().x;

        /// <summary>
        /// Wraps within the current width when it is positive; the width itself stays unchanged.
        /// </summary>
        public void TrimHeight() => Height = GetTrimmedSize(Width > 0 ? Width : float.MaxValue).y;

        public void SetScale(float scale) => Scale = new Vector3(scale, scale, 1);

        protected override void Initialize()
        {
            base.Initialize();
            // Reads the lazy property so the text component exists as soon as the label is
            // initialised.
            _ = TextComponent;
        }
    }
}
