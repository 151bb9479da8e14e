using System;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// A text field container that holds a whole number; empty or unparsable text is null.
    /// OnChanged gets every change of the text, typed or set through Value (as the field notifies
    /// it: only when the text differs), but not SetValueWithoutNotify.
    /// </summary>
    public class IntegerFieldContainer : TextFieldContainer
    {
        public IntegerFieldContainer(VisualElement root) : base(root)
        {
            RegisterValueChangedCallback(evt => OnChanged?.Invoke(Parse(evt.newValue)));
        }

        public Action<int?> OnChanged { get; set; }

        public int? Value
        {
            get => Parse(Text);
            set => Text = value?.ToString() ?? string.Empty;
        }

        public void SetValueWithoutNotify(int? value) => SetTextWithoutNotify(value?.ToString() ?? string.Empty);

        private static int? Parse(string text) => int.TryParse(text?.Trim(), out var result) ? result : null;
    }
}
