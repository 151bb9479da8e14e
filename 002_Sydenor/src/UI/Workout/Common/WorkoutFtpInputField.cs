/*
 * Integer input field for an FTP value. Plus and minus buttons at its right end step the value by
 * 5 within the UserConstants.MmdFtp bounds. Each step parses the current text, writes back the
 * clamped result and calls RefreshButtons, which dims any button whose next full step would leave
 * the range.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common
{
    public class WorkoutFtpInputField : UIWorkoutInputField
    {
        private const int Increase = 5;

        private SimpleButton plusButton;
        private SimpleButton minusButton;

        public Button PlusButtonComponent => plusButton.ButtonComponent;
        public Button MinusButtonComponent => minusButton.ButtonComponent;

        protected override void Initialize()
        {
            base.Initialize();

            // Integer-only typing keeps the parse in Plus and Minus working, except when the text
            // is empty.
            ContentType = TMPro.TMP_InputField.ContentType.IntegerNumber;
            var style = ButtonStyles.Tertiary.XLargeRoundIcon.With(null, null,
                ButtonStyles.RoundIconLayout(56f), null, null, null, 40f, 0, null);

            plusButton = ButtonFactory.Design3.Create(transform, "plusButton", style, icon:Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-plus"), action: Plus);
            minusButton = ButtonFactory.Design3.Create(transform, "minusButton", style,
                icon: Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-minus"), action: Minus);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            plusButton.CenterY = Height / 2;
            // Plus sits 4 pixels in from the right edge, with minus directly to its left; both are
            // vertically centered.
            plusButton.Right = Width - 4;
            
            minusButton.CenterY = Height / 2;
            minusButton.Right = plusButton.Left;
        }

        private void Plus()
        {
            if (int.TryParse(Text, out var value))
            {
                // Because of the clamp, a value 3 below Max steps up to exactly Max. Text that
                // does not parse, such as an empty field, is left unchanged.
                Text = Mathf.Clamp(value + Increase, UserConstants.MmdFtp.Min, UserConstants.MmdFtp.Max).ToString();
            }

            RefreshButtons();
        }

        private void Minus()
        {
            if (int.TryParse(Text, out var value))
            {
                Text = Mathf.Clamp(value - Increase, UserConstants.MmdFtp.Min, UserConstants.MmdFtp.Max).ToString();
            }

            RefreshButtons();
        }

        public void RefreshButtons()
        {
            if (int.TryParse(Text, out var value))
            {
                // A button dims as soon as a full step would cross the bound. With 3 left below
                // Max, plus is dimmed, yet a click still clamps the value up to Max.
                EnableButton(plusButton, value + Increase <= UserConstants.MmdFtp.Max);
                EnableButton(minusButton, value - Increase >= UserConstants.MmdFtp.Min);
            }
            else
            {
                // Text that does not parse dims both buttons.
                EnableButton(plusButton, false);
                EnableButton(minusButton, false);
            }
        }

        private void EnableButton(SimpleButton button, bool enable)
        {
            // Changes only the opacity; the button stays clickable.
            button.Alpha = enable ? 1f : 0.5f;
        }
    }
}
