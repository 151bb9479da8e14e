/*
 * Builds date-picker controls made of day, month and year dropdowns, with a label and an error
 * label, and styles them. Create makes the picker under a parent, sets its texts and its 225x44
 * default size, then calls SetStyle, which can also restyle an existing picker. SetStyle sets
 * colors, fonts and sizes, and hands each of the three dropdowns to SetDropdownStyle with the
 * picker's foreground colors, so the dropdown arrow can be recolored when the value changes.
 */
using Sydenor.UI.Common.Consts;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;

namespace Sydenor.UI.Common.Factories
{
    public static class DatePickerFactory
    {
        /// <summary>
        /// The height for Date Picker.
        /// </summary>
        public const float Height = 44f;

        /// <summary>
        /// The recommended initial width for Date Picker.
        /// </summary>
        public const float DefaultWidth = 225f;

        /// <summary>
        /// Returns a picker that is already styled; SetStyle leaves the picker's own Size alone, so
        /// the 225x44 set here stays until the caller changes it.
        /// </summary>
        public static UIDatePicker Create(Transform parent,
                                          string label,
                                          string validationErrorMessage)
        {
            UIDatePicker datePicker = UIRect.Create<UIDatePicker>(parent);

            datePicker.LabelText = label;
            datePicker.ErrorMessageText = validationErrorMessage;
            datePicker.Size = new Vector2(DefaultWidth, Height);
            SetStyle(datePicker);

            return datePicker;
        }

        public static void SetStyle(UIDatePicker datePicker)
        {
            datePicker.BorderColor = Colors.Orange;
            datePicker.BorderWidth = 0f;
            datePicker.SelectedBackgroundColor = Colors.Blue;
            datePicker.NotSelectedBackgroundColor = Colors.LightGray;

            datePicker.SelectedForegroundColor = Colors.White;
            datePicker.NotSelectedForegroundColor = Colors.Black;

            datePicker.SetCornerRadius(float.MaxValue);

            // Day and month dropdowns are 52x32, and the year dropdown below is wider at 64x32.
            datePicker.DayDropdown.Size = new Vector2(52f, 32f);
            // The foreground colors are read back from the picker, so this call must come after
            // the two foreground assignments above or the dropdowns would get the old colors.
            SetDropdownStyle(datePicker.DayDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);

            datePicker.MonthDropdown.Size = new Vector2(52f, 32f);
            SetDropdownStyle(datePicker.MonthDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);

            datePicker.YearDropdown.Size = new Vector2(64f, 32f);
            SetDropdownStyle(datePicker.YearDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);

            LabelFactory.SetStyle(datePicker.Label, 16, Fonts.WorkSansBold);
            datePicker.Label.Color = Colors.Gray;
            datePicker.ErrorLabel.Color = Colors.DarkOrange;
            datePicker.ErrorLabel.Font = Fonts.WorkSansBold;
            datePicker.ErrorLabel.FontSize = 16;
        }

        /// <summary>
        /// Styles one dropdown and adds a listener that recolors its arrow image on each value
        /// change; the two Color structs are captured as copies, so later changes to the picker's
        /// colors do not reach this listener.
        /// </summary>
        private static void SetDropdownStyle(UIDropdown dropdown, Color selectedForegroundColor, Color notSelectedForegroundColor)
        {
            dropdown.ItemHeight = 30f;
            dropdown.Label.Alignment = TextAnchor.MiddleLeft;
            dropdown.Label.FontSize = 12f;
            dropdown.Label.Font = Fonts.WorkSansBlack;
            // The arrow sprite is loaded by path from a Resources folder; Resources.Load returns
            // null when no sprite exists at that path.
            dropdown.Icon = Resources.Load<Sprite>("Images/Icons/arrow-down");
            dropdown.Image.Size = new Vector2(10f, 5f);
            dropdown.Image.Color = Colors.Black;
            dropdown.LeftInset = 7f;
            dropdown.RightInset = 7f;
            dropdown.ItemsView.SetCornerRadius(12f);
            dropdown.ItemsView.MaskChildren = true;

            dropdown.SetCornerRadius(float.MaxValue);

            // Index 0 shows the arrow in the not-selected foreground color and any other index in
            // the selected one; until the first change, the arrow keeps the black set above.
            dropdown.OnValueChanged.AddListener((Value) =>
            {
                if (Value == 0)
                {
                    dropdown.Image.Color = notSelectedForegroundColor;
                }
                else
                {
                    dropdown.Image.Color = selectedForegroundColor;
                }
            });
        }
    }
}
