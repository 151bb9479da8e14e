/*
 * Wraps a TextField and shows a placeholder label while the field's value is null or empty. The
 * placeholder is found by name or created and added to the field. Every path that changes the
 * value (user edits through the change callback, the Text setter and SetTextWithoutNotify) ends in
 * UpdatePlaceholder, so the label's visibility tracks the value.
 */
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// Wraps the TextField of a field container template and shows a placeholder while the
    /// field is empty.
    /// </summary>
    public class TextFieldContainer : UitkTemplateScript
    {
        private const string PlaceholderName = "Placeholder";

        protected readonly TextField textField;
        private readonly Label placeholder;

        public TextFieldContainer(VisualElement root) : base(root)
        {
            // The root may itself be the TextField or may contain one.
            textField = root as TextField ?? root.AssertQ<TextField>();
            placeholder = root.Q<Label>(PlaceholderName);
            if (placeholder == null)
            {
                // A created placeholder is absolutely positioned and ignores picking, so it
                // overlays the field without taking clicks.
                placeholder = new Label { name = PlaceholderName, pickingMode = PickingMode.Ignore };
                placeholder.AddToClassList("placeholder");
                placeholder.style.position = Position.Absolute;
                textField.Add(placeholder);
            }
            textField.RegisterValueChangedCallback(_ => UpdatePlaceholder());
            UpdatePlaceholder();
        }

        public string Text
        {
            // Text never returns null; an unset field reads as an empty string.
            get => textField.value ?? string.Empty;
            set
            {
                textField.value = value;
                // Updating here as well keeps the placeholder right even when no change event is
                // raised.
                UpdatePlaceholder();
            }
        }

        public string PlaceholderText
        {
            get => placeholder.text;
            set
            {
                placeholder.text = value;
                UpdatePlaceholder();
            }
        }

        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<string>> callback) =>
            textField.RegisterValueChangedCallback(callback);

        /// <summary>
        /// Changes the text without raising change events, so callbacks added through
        /// RegisterValueChangedCallback do not run; the placeholder is still updated.
        /// </summary>
        protected void SetTextWithoutNotify(string text)
        {
            textField.SetValueWithoutNotify(text);
            UpdatePlaceholder();
        }

        private void UpdatePlaceholder() => placeholder.SetDisplay(string.IsNullOrEmpty(textField.value));
    }
}
