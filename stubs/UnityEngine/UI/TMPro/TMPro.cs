// Stand-in for TextMesh Pro (TMPro: TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField, TMP_FontAsset, TMP_Settings, enums): components that hold their text and settings; no glyph is laid out or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64,
        Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    // Each value combines one horizontal and one vertical option.
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032
    }

    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int lineNumber;
        public Vector3 topLeft, bottomLeft, topRight, bottomRight;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
    }

    public class TMP_Settings : ScriptableObject
    {
        public static List<TMP_FontAsset> fallbackFontAssets { get; set; } = new();
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == (value ?? string.Empty)) return;
                m_text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public TMP_FontAsset font { get; set; }
        public TMP_Text linkedTextComponent { get; set; }
        public TMP_TextInfo textInfo { get; } = new();
        public float fontSize { get; set; } = 36;
        public float fontSizeMin { get; set; } = 18;
        public float fontSizeMax { get; set; } = 72;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;
        public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;

        public TextAlignmentOptions alignment
        {
            get => (TextAlignmentOptions)((int)horizontalAlignment | (int)verticalAlignment);
            set
            {
                horizontalAlignment = (HorizontalAlignmentOptions)((int)value & 0xFF);
                verticalAlignment = (VerticalAlignmentOptions)((int)value & 0xFF00);
            }
        }

        // Estimated from the line count and font size: no glyphs are measured.
        private float LineHeight => fontSize * (1.2f + lineSpacing / 100f);
        public virtual float preferredHeight => m_text.Split('\n').Length * LineHeight;

        // Places each character on its line from the top left of the rect with an estimated advance of half an em plus the spacing.
        // As in TextMesh Pro, the array only grows (to the next power of two), so entries past the count keep earlier texts' values.
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            var r = rectTransform != null ? rectTransform.rect : default;
            var advance = fontSize * (0.5f + characterSpacing / 100f);
            var chars = textInfo.characterInfo;
            if (chars.Length <= m_text.Length) Array.Resize(ref chars, (int)System.Numerics.BitOperations.RoundUpToPowerOf2((uint)m_text.Length + 1));
            float x = r.xMin, top = r.yMax;
            var line = 0;
            for (var i = 0; i < m_text.Length; i++)
            {
                // Only UpperCase changes the characters; LowerCase and SmallCaps, which TextMesh
                // Pro applies, leave them as typed.
                var c = (fontStyle & FontStyles.UpperCase) != 0 ? char.ToUpperInvariant(m_text[i]) : m_text[i];
                var bottom = top - LineHeight;
                chars[i] = new TMP_CharacterInfo
                {
                    character = c, lineNumber = line,
                    topLeft = new Vector3(x, top), bottomLeft = new Vector3(x, bottom),
                    topRight = new Vector3(x + advance, top), bottomRight = new Vector3(x + advance, bottom),
                };
                if (c == '\n') { line++; x = r.xMin; top = bottom; }
                else x += advance;
            }
            textInfo.characterInfo = chars;
            // Rich text tags are not parsed and lines never wrap, so tag characters are counted
            // like any other and only '\n' starts a new line.
            textInfo.characterCount = m_text.Length;
            textInfo.lineCount = line + 1;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;
        private ContentType m_ContentType;
        public bool isFocused { get; private set; }

        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public int caretWidth { get; set; } = 1;
        public bool onFocusSelectAll { get; set; } = true;
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new();
        public SubmitEvent onSubmit { get; set; } = new();
        public SelectionEvent onSelect { get; set; } = new();
        public SelectionEvent onDeselect { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();
        private bool password => m_ContentType is ContentType.Password or ContentType.Pin;

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                if (value is ContentType.Standard or ContentType.Autocorrected or ContentType.Custom) return;
                // keyboardType is left unchanged here, while TextMesh Pro's content types also set
                // it, for example EmailAddress to the email keyboard.
                lineType = LineType.SingleLine;
                characterValidation = value switch
                {
                    ContentType.IntegerNumber => CharacterValidation.Integer,
                    ContentType.DecimalNumber => CharacterValidation.Decimal,
                    ContentType.Alphanumeric => CharacterValidation.Alphanumeric,
                    ContentType.Name => CharacterValidation.Name,
                    ContentType.EmailAddress => CharacterValidation.EmailAddress,
                    ContentType.Pin => CharacterValidation.Digit,
                    _ => CharacterValidation.None,
                };
            }
        }

        public string text { get => m_Text; set => SetText(value, true); }

        // Keeps the characters the validation and the limit allow, shows the result and reports it.
        private void SetText(string value, bool sendCallback)
        {
            var v = new string((value ?? string.Empty).Where((c, i) => IsValid(c, i)).ToArray());
            if (lineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\r", "");
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (m_Text == v) return;
            m_Text = v;
            if (textComponent != null) textComponent.text = password ? new string('*', v.Length) : v;
            if (placeholder != null) placeholder.enabled = v.Length == 0;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Decimal accepts any number of separators, Name and EmailAddress use only the simple
        /// character tests below, and Regex and CustomValidator accept everything; TextMesh Pro
        /// allows one separator and applies stricter rules.
        /// </summary>
        private bool IsValid(char c, int pos) => characterValidation switch
        {
            CharacterValidation.Digit => char.IsDigit(c),
            CharacterValidation.Integer => char.IsDigit(c) || c == '-' && pos == 0,
            CharacterValidation.Decimal => char.IsDigit(c) || c == '-' && pos == 0 || c == '.' || c == ',',
            CharacterValidation.Alphanumeric => char.IsLetterOrDigit(c),
            CharacterValidation.Name => char.IsLetter(c) || c == ' ' || c == '\'',
            CharacterValidation.EmailAddress => !char.IsWhiteSpace(c),
            _ => true,
        };

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || isFocused) return;
            // Focus is taken at once here, while TextMesh Pro sets isFocused on its next update.
            isFocused = true;
            // As the engine does, the field takes the selection (what was selected before is deselected).
            if (EventSystem.current is { alreadySelecting: false } system && system.currentSelectedGameObject != gameObject) system.SetSelectedGameObject(gameObject);
            onSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!isFocused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }
}
