/*
 * Checks the copy-with-changes helpers of button styles and button colors, and the width of a
 * bordered button. Each test builds a value, derives a changed copy and compares the parts that
 * should change with those that should stay.
 */
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class ButtonStylesTests
    {
        [Fact]
        public void WithReplacesOnlyTheGivenMeasures()
        {
            var style = ButtonStyles.Accent.XLarge;

            // Only icon size and height are given; the asserts compare the corner radius, inset
            // and colors with the original.
            var changed = style.With(iconSize: 40, height: 48);

            Assert.Equal(40, changed.IconSize);
            Assert.Equal(48, changed.Height);
            Assert.Equal(style.CornerRadius, changed.CornerRadius);
            Assert.Equal(style.Inset, changed.Inset);
            Assert.Equal(style.ButtonColors.Background.Rest, changed.ButtonColors.Background.Rest);
            Assert.Equal(style.ButtonColors.Text.Rest, changed.ButtonColors.Text.Rest);
        }

        [Fact]
        public void ColorsKeepTheOtherPartsAndTheSpinnerFollowsTheText()
        {
            // The third part, with white at rest and gray on hover, is the text; the spinner is
            // expected to take its rest color, white, without being given.
            var colors = new ButtonColors(new StateColors(Color.black), new StateColors(Color.clear),
                new StateColors(Color.white, Color.gray), new StateColors(Color.white));

            var changed = colors.With(icon: new StateColors(Color.red));

            Assert.Equal(Color.white, colors.Spinner);
            Assert.Equal(Color.red, changed.Icon.Rest);
            Assert.Equal(Color.gray, changed.Text.Hover);
            Assert.Equal(Color.black, changed.Background.Rest);
        }

        [Fact]
        public void ABorderedButtonIsAsWideAsItsLabelAtItsOwnFontSize()
        {
            // Small size is expected to set a 12 px font, and the button is expected to be exactly
            // as wide as the label's trimmed size, with nothing added.
            var button = ButtonFactory.CreateWithBorder(null, "Select your device manually", Color.clear, Color.white, Color.white, 1,
                size: ButtonSize.Small);

            Assert.Equal(12f, button.Label.FontSize);
            Assert.Equal(button.Label.GetTrimmedSize().x, button.Width);
        }
    }
}
