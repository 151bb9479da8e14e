/*
 * Builds text input fields in two styles. In the classic style, an InputFieldSize picks the height
 * and font size. In the Design3 style, an InputFieldStyle gives the height, colors, label style
 * and inset. Create and CreateErrorHighlighted share BaseSetup (width, height, style and hover
 * pointer) and then wire the change callback. It is connected directly, or through an
 * InputFieldDebouncer component when debounceSeconds is above zero. Design3.Create wires the
 * callback and pointer first and applies Style last.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using UnityEngine.Events;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Common.Factories
{
    public static class InputFieldFactory
    {
        public const float SmallHeight = 30;
        public const float PlainHeight = 44;
        public const float LargeHeight = 60;

        public const float DefaultWidth = 225;

        public const float CornerRadius = float.MaxValue;

        public static readonly Insets Insets = new (20, 6, 20, 6);
        
        public const float DefaultDebounceDelay = 1f;

        /// <summary>
        /// With a null onValueChanged, no listener is added. With debounceSeconds of 0 or below,
        /// the callback is attached directly and fires on every change.
        /// </summary>
        public static UIInputField Create(Transform parent,
            InputFieldSize size = InputFieldSize.Plain,
            TextAnchor alignment = TextAnchor.MiddleLeft,
            UnityAction<string> onValueChanged = null,
            float debounceSeconds = 0)
        {
            var inputField = UIRect.Create<UIInputField>(parent, null);

            BaseSetup(inputField, size, alignment);

            if(onValueChanged != null)
            {
                if (debounceSeconds > 0)
                {
                    // The debouncer lives on the field's own GameObject. Every changed value goes
                    // to it, and it is set up with the delay and the real callback.
                    var debouncer = inputField.gameObject.AddComponent<InputFieldDebouncer>();
                    debouncer.Initialize(debounceSeconds, onValueChanged);
                    inputField.OnValueChanged.AddListener(s => debouncer.OnInputValueChanged(s));
                }
                else
                {
                    inputField.OnValueChanged.AddListener(onValueChanged);
                }
            }

            return inputField;
        }
        
        public static UIErrorHighlightedInputField CreateErrorHighlighted(Transform parent,
            InputFieldSize size = InputFieldSize.Plain,
            TextAnchor alignment = TextAnchor.MiddleLeft,
            UnityAction<string> onValueChanged = null,
            float debounceSeconds = 0)
        {
            // Same setup as Create, but the control is a UIErrorHighlightedInputField. It goes
            // through BaseSetup as a UIInputField.
            var inputField = UIRect.Create<UIErrorHighlightedInputField>(parent, null);

            BaseSetup(inputField, size, alignment);

            if(onValueChanged != null)
            {
                if (debounceSeconds > 0)
                {
                    var debouncer = inputField.gameObject.AddComponent<InputFieldDebouncer>();
                    debouncer.Initialize(debounceSeconds, onValueChanged);
                    inputField.OnValueChanged.AddListener(s => debouncer.OnInputValueChanged(s));
                }
                else
                {
                    inputField.OnValueChanged.AddListener(onValueChanged);
                }
            }

            return inputField;
        }

        public static void SetStyle(UIInputField inputField, 
            InputFieldSize size = InputFieldSize.Plain,
            TextAnchor alignment = TextAnchor.MiddleLeft)
        {

            inputField.BackgroundColor = Colors.White;
            inputField.CaretWidth = 2;
            // The placeholder is kept visible at all times instead of only when the field is
            // empty.
            inputField.AlwaysShowPlaceholder = true;

            // The font size follows the size table: Plain 16, Small 14, Large 19. Text and
            // placeholder use the same size.
            var fontSize = GetFontSize(size);

            // LabelFactory.SetStyle resets the color, so the text and placeholder colors are set
            // after it.
            LabelFactory.SetStyle(inputField.Label, fontSize, Fonts.WorkSansBold);
            inputField.Label.Color = Colors.Black;
            inputField.Label.Alignment = alignment;

            LabelFactory.SetStyle(inputField.Placeholder, fontSize, Fonts.WorkSansBold);
            inputField.Placeholder.Color = Colors.Gray;
            inputField.Placeholder.Alignment = alignment;

            inputField.Insets = Insets;

            inputField.SetCornerRadius(CornerRadius);
        }
        
        /// <summary>
        /// The width is fixed at 225. The height and font size come from the same size value, so
        /// they stay consistent.
        /// </summary>
        private static void BaseSetup(UIInputField inputField, InputFieldSize size, TextAnchor alignment)
        {
            inputField.Width = DefaultWidth;
            inputField.Height = GetHeight(size);

            SetStyle(inputField, size, alignment);

            inputField.AddComponent<MouseOverPointer>();
        }

        public static float GetHeight(InputFieldSize size)
        {
            switch (size)
            {
                case InputFieldSize.Plain: return PlainHeight;
                case InputFieldSize.Small: return SmallHeight;
                case InputFieldSize.Large: return LargeHeight;
            }

            // Any InputFieldSize not listed above falls back to the Plain height of 44.
            return PlainHeight;
        }

        public static int GetFontSize(InputFieldSize size)
        {
            switch (size)
            {
                case InputFieldSize.Plain: return 16;
                case InputFieldSize.Small: return 14;
                case InputFieldSize.Large: return 19;
            }

            // Any size not listed falls back to the Plain font size of 16.
            return 16;
        }
 
        public static class Design3
        {
            public static UIInputField Create(
                Transform parent,
                string name,
                InputFieldStyle style,
                UnityAction<string> onValueChanged = null,
                string placeholder = null,
                float debounceSeconds = 0)
            {
                var input = UIRect.Create<UIInputField>(parent, name);

                if (placeholder != null)
                {
                    input.PlaceholderText = placeholder;
                }

                // Debouncing applies only when both a positive delay and a callback are given.
                if (debounceSeconds > 0 && onValueChanged != null)
                {
                    var debouncer = input.gameObject.AddComponent<InputFieldDebouncer>();
                    debouncer.Initialize(debounceSeconds, onValueChanged);
                    input.OnValueChanged.AddListener(s => debouncer.OnInputValueChanged(s));
                }
                else
                {
                    // Otherwise a listener is still attached. Its null-conditional call makes a
                    // missing callback a no-op.
                    input.OnValueChanged.AddListener(s => onValueChanged?.Invoke(s));
                }
            
                input.AddComponent<MouseOverPointer>();
            
                // Style also sets Height, so no separate height step is needed here.
                Style(input, style);

                return input;
            }

            public static void Style(UIInputField input, InputFieldStyle style)
            {
                input.BackgroundColor = style.BackgroundColor;
                input.Height = style.Height;
                input.CaretWidth = style.CaretWidth;
                
                LabelFactory.Design3.Style(input.Label, style.LabelStyle, style.TextColor);
                // LabelFactory.Design3.Style applies the style's own alignment, so MiddleLeft has
                // to be forced after it. The same is done for the placeholder.
                input.Label.Alignment = TextAnchor.MiddleLeft;

                LabelFactory.Design3.Style(input.Placeholder, style.LabelStyle, style.PlaceholderColor);
                input.Placeholder.Alignment = TextAnchor.MiddleLeft;

                // A single inset value from the style is passed to the Insets constructor.
                input.Insets = new Insets(style.Inset);
            }
        }
    }
}
