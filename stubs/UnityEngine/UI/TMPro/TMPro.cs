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
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64,
        Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }

    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    // Each value combines one horizontal and one vertical option.
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
        Converted = 65535
    }

    public class TMP_Asset : ScriptableObject
    {
        public int hashCode { get; set; }
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public Font sourceFontFile { get; set; }
        public Material material { get; set; }
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new();

        public static TMP_FontAsset CreateFontAsset(Font font) => new() { name = font?.name, sourceFontFile = font };
        public bool HasCharacter(char character) => sourceFontFile != null;
    }

    public class TMP_Settings : ScriptableObject
    {
        public static List<TMP_FontAsset> fallbackFontAssets { get; set; } = new();
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;
        private HorizontalAlignmentOptions m_Horizontal = HorizontalAlignmentOptions.Left;
        private VerticalAlignmentOptions m_Vertical = VerticalAlignmentOptions.Top;

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == (value ?? string.Empty)) return;
                m_text = value ?? string.Empty;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = string.Format(sourceText.Replace("{0}", "{0:G}"), arg0);
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get; set; }
        public virtual Material fontMaterial { get; set; }
        public float fontSize { get; set; } = 36;
        public float fontSizeMin { get; set; } = 18;
        public float fontSizeMax { get; set; } = 72;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;
        public Color faceColor { get; set; } = Color.white;
        public Color outlineColor { get; set; } = Color.black;
        public float outlineWidth { get; set; }
        public bool enableVertexGradient { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public bool richText { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public bool enableWordWrapping { get => textWrappingMode != TextWrappingModes.NoWrap; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public bool isTextOverflowing => false;
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public Vector4 margin { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public bool parseCtrlCharacters { get; set; } = true;

        public HorizontalAlignmentOptions horizontalAlignment { get => m_Horizontal; set => m_Horizontal = value; }
        public VerticalAlignmentOptions verticalAlignment { get => m_Vertical; set => m_Vertical = value; }

        public TextAlignmentOptions alignment
        {
            get => (TextAlignmentOptions)((int)m_Horizontal | (int)m_Vertical);
            set
            {
                m_Horizontal = (HorizontalAlignmentOptions)((int)value & 0xFF);
                m_Vertical = (VerticalAlignmentOptions)((int)value & 0xFF00);
            }
        }

        // Sizes are estimated from the character count and font size: no glyphs are measured.
        private string Shown => (fontStyle & FontStyles.UpperCase) != 0 ? m_text.ToUpperInvariant() : m_text;
        public virtual float preferredWidth => GetPreferredValues(Shown).x;
        public virtual float preferredHeight => GetPreferredValues(Shown).y;
        public float renderedWidth => preferredWidth;
        public float renderedHeight => preferredHeight;
        public Bounds textBounds => new(Vector3.zero, GetPreferredValues(Shown));
        public Vector2 GetPreferredValues() => GetPreferredValues(Shown);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(Shown);

        public Vector2 GetPreferredValues(string value)
        {
            var lines = (value ?? string.Empty).Split('\n');
            var width = lines.Max(l => l.Length) * fontSize * 0.5f + lines.Max(l => Math.Max(0, l.Length - 1)) * characterSpacing * fontSize / 100f;
            var height = lines.Length * fontSize * (1.2f + lineSpacing / 100f);
            return new Vector2(width + margin.x + margin.z, height + margin.y + margin.w);
        }

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => Rebuild();
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        private string m_Text = string.Empty;
        private ContentType m_ContentType;

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public TMP_FontAsset fontAsset { get; set; }
        public float pointSize { get; set; } = 14;
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public char asteriskChar { get; set; } = '*';
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
        public bool isFocused { get; private set; }
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool onFocusSelectAll { get; set; } = true;
        public bool resetOnDeActivation { get; set; } = true;
        public bool restoreOriginalTextOnEscape { get; set; } = true;
        public bool shouldHideMobileInput { get; set; }
        public bool shouldHideSoftKeyboard { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new();
        public SubmitEvent onSubmit { get; set; } = new();
        public SelectionEvent onSelect { get; set; } = new();
        public SelectionEvent onDeselect { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();
        public bool multiLine => lineType != LineType.SingleLine;

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                (lineType, inputType, characterValidation) = value switch
                {
                    ContentType.IntegerNumber => (LineType.SingleLine, InputType.Standard, CharacterValidation.Integer),
                    ContentType.DecimalNumber => (LineType.SingleLine, InputType.Standard, CharacterValidation.Decimal),
                    ContentType.Alphanumeric => (LineType.SingleLine, InputType.Standard, CharacterValidation.Alphanumeric),
                    ContentType.Name => (LineType.SingleLine, InputType.Standard, CharacterValidation.Name),
                    ContentType.EmailAddress => (LineType.SingleLine, InputType.Standard, CharacterValidation.EmailAddress),
                    ContentType.Password => (LineType.SingleLine, InputType.Password, CharacterValidation.None),
                    ContentType.Pin => (LineType.SingleLine, InputType.Password, CharacterValidation.Digit),
                    ContentType.Autocorrected => (lineType, InputType.AutoCorrect, CharacterValidation.None),
                    ContentType.Custom => (lineType, inputType, characterValidation),
                    _ => (lineType, InputType.Standard, CharacterValidation.None),
                };
            }
        }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        // Keeps the characters the validation and the limit allow, shows the result and reports it.
        private void SetText(string value, bool sendCallback)
        {
            var v = new string((value ?? string.Empty).Where((c, i) => IsValid(c, i)).ToArray());
            if (lineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\r", "");
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (m_Text == v) return;
            m_Text = v;
            caretPosition = Math.Min(caretPosition, v.Length);
            if (textComponent != null) textComponent.text = inputType == InputType.Password ? new string(asteriskChar, v.Length) : v;
            if (placeholder != null) placeholder.enabled = v.Length == 0;
            if (sendCallback) onValueChanged.Invoke(v);
        }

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
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void MoveTextStart(bool shift) => caretPosition = 0;

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!isFocused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        public virtual void OnCancel(BaseEventData eventData) => DeactivateInputField();
    }
}
