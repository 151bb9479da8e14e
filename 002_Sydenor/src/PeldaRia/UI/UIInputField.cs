/*
 * Wraps a TextMeshPro input field and builds its parts in code: a Text Area view holding the typed
 * text label and the placeholder label. Initialize hands these to the input field as its viewport,
 * text component and placeholder, which needs the lazily created children to exist first. The
 * input field's own events are exposed directly, except OnEnterPressed, which is created on first
 * read and fed by onSubmit. LayoutChildren fits the text area inside Insets, sizes both labels to
 * it and refreshes the placeholder's visibility, which also updates on every text change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI
{
    /// <summary>
    /// A text input within the insets, with a placeholder shown while it is empty.
    /// </summary>
    public class UIInputField : UIView
    {
        private TMP_InputField inputField;
        private UIView textArea;
        private UILabel label;
        private UILabel placeholder;
        private UnityEvent<bool> onEnterPressed;

        /// <summary>
        /// Found on the game object or added on first read, then cached; most properties below read
        /// and write through it.
        /// </summary>
        public TMP_InputField InputFieldComponent => inputField != null ? inputField : inputField = GetComponent<TMP_InputField>() ?? gameObject.AddComponent<TMP_InputField>();

        public UIView TextArea => textArea != null ? textArea : textArea = Create<UIView>(transform, "Text Area");

        public UILabel Label => label != null ? label : label = Create<UILabel>(TextArea.transform, "Text");

        public UILabel Placeholder => placeholder != null ? placeholder : placeholder = Create<UILabel>(TextArea.transform, "Placeholder");

        public string Text
        {
            get => InputFieldComponent.text;
            // Null becomes an empty string.
            set => InputFieldComponent.text = value ?? string.Empty;
        }

        public string PlaceholderText
        {
            get => Placeholder.Text;
            set => Placeholder.Text = value;
        }

        /// <summary>
        /// Keeps the placeholder visible while text is typed.
        /// </summary>
        public bool AlwaysShowPlaceholder { get; set; }

        public TouchScreenKeyboardType KeyboardType
        {
            get => InputFieldComponent.keyboardType;
            set => InputFieldComponent.keyboardType = value;
        }

        public TMP_InputField.OnChangeEvent OnValueChanged => InputFieldComponent.onValueChanged;

        /// <summary>
        /// Enter was pressed; the argument tells whether the field still had the focus.
        /// </summary>
        public UnityEvent<bool> OnEnterPressed
        {
            get
            {
                // The onSubmit listener is added on the first read only, so it is registered once,
                // and submits before that first read reach no one.
                if (onEnterPressed == null)
                {
                    onEnterPressed = new UnityEvent<bool>();
                    // Reads isFocused when the submit happens, not when the listener was added.
                    InputFieldComponent.onSubmit.AddListener(_ => onEnterPressed.Invoke(InputFieldComponent.isFocused));
                }
                return onEnterPressed;
            }
        }

        public TMP_InputField.SelectionEvent OnSelected => InputFieldComponent.onSelect;

        public TMP_InputField.SelectionEvent OnDeselected => InputFieldComponent.onDeselect;

        public TMP_InputField.ContentType ContentType
        {
            get => InputFieldComponent.contentType;
            set => InputFieldComponent.contentType = value;
        }

        public int CaretWidth
        {
            get => InputFieldComponent.caretWidth;
            set => InputFieldComponent.caretWidth = value;
        }

        public bool OnFocusedSelectAll
        {
            get => InputFieldComponent.onFocusSelectAll;
            set => InputFieldComponent.onFocusSelectAll = value;
        }

        /// <summary>
        /// Eight on the left and right and none at the top or bottom.
        /// </summary>
        public Insets Insets { get; set; } = new Insets(8, 0, 8, 0);

        public float LeftInset
        {
            get => Insets.left;
            // Builds a new Insets with the other three sides unchanged, since only the left side
            // is meant to change.
            set => Insets = new Insets(value, Insets.top, Insets.right, Insets.bottom);
        }

        public float RightInset
        {
            get => Insets.right;
            set => Insets = new Insets(Insets.left, Insets.top, value, Insets.bottom);
        }

        public void ActivateInputField() => InputFieldComponent.ActivateInputField();

        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = true;
            InputFieldComponent.textViewport = TextArea.RectTransform;
            InputFieldComponent.textComponent = Label.TextComponent;
            InputFieldComponent.placeholder = Placeholder.TextComponent;
            // Keeps the placeholder in step with the text after each edit.
            OnValueChanged.AddListener(_ => UpdatePlaceholder());
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            TextArea.Position = new Vector2(Insets.left, Insets.top);
            // The text area fills the field minus the insets, and both labels share its full size.
            TextArea.Size = new Vector2(Width - Insets.leftRight, Height - Insets.topBottom);
            Label.Size = TextArea.Size;
            Placeholder.Size = TextArea.Size;
            UpdatePlaceholder();
        }

        /// <summary>
        /// Shown while the text is empty or AlwaysShowPlaceholder is on, hidden otherwise.
        /// </summary>
        private void UpdatePlaceholder() => Placeholder.Active = AlwaysShowPlaceholder || string.IsNullOrEmpty(Text);
    }
}
