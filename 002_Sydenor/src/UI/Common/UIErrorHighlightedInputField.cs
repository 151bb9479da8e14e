/*
 * Marks an input field as invalid by turning its border to the negative text colour and showing a
 * message in a label under it. SetError saves the border colour in use when an error first appears
 * and puts it back when the error clears. It then flags a layout, and LayoutChildren sizes the
 * label to the field's width and places it 4 units below the field.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// An input field that shows a validation error: a red border and the message in a label just
    /// below the field.
    /// </summary>
    public class UIErrorHighlightedInputField : UIInputField
    {
        private Color normalBorderColor;
        private bool hasError;

        public UILabel ErrorLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            ErrorLabel = LabelFactory.Design3.Create(transform, "ErrorLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Negative);
            ErrorLabel.Active = false;
        }

        public void SetError(bool error, string message = null)
        {
            // The border is saved only on the change into error. Saving it on every call would
            // store the red error colour, and that red would stay after the error clears.
            if (error && !hasError)
                normalBorderColor = BorderColor;
            else if (!error && hasError)
                BorderColor = normalBorderColor;
            if (error)
                BorderColor = Colors.Design3.Text.Negative;

            hasError = error;
            ErrorLabel.Text = error ? message : string.Empty;
            // An error with a null or empty message still turns the border red but keeps the label
            // hidden.
            ErrorLabel.Active = error && !string.IsNullOrEmpty(message);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            ErrorLabel.Width = Width;
            ErrorLabel.TrimHeight();
            ErrorLabel.Position = new Vector2(0, Height + 4);
        }
    }
}
