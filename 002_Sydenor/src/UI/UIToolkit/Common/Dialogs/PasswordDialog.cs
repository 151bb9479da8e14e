/*
 * Asks for a password in a text field. Confirm closes the dialog, passing the field's text to
 * Close, and Cancel closes it without the text. A navigation map lets directional input move
 * between the field, the two buttons and the dialog's close button. The text field is the default
 * focus.
 */
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public class PasswordDialog : UitkDialog
    {
        public override VisualElement Root { get; }

        private readonly TextFieldContainer inputFieldContainer;
        private readonly Button confirmButton;
        private readonly Button cancelButton;

        public PasswordDialog()
        {
            Root = UitkScreensManager.Instance.GetDialogAsset<PasswordDialog>().Instantiate();

            inputFieldContainer = new TextFieldContainer(Root.AssertQ("InputFieldContainer"));
            // Unlike the input container, these lookups use Q rather than AssertQ.
            confirmButton = Root.Q<Button>("ConfirmButton");
            cancelButton = Root.Q<Button>("CancelButton");

            confirmButton.Clicked(() => Close(inputFieldContainer.Text));
            cancelButton.Clicked(Close);
            ReScan();
        }

        /// <summary>
        /// Down from the field reaches Confirm, and Up reaches the close button. Confirm and Cancel
        /// sit side by side, and both lead back up to the field.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            // CloseButton can be null. Its own links are then skipped by the null-conditional
            // call, and Up from the field targets null.
            Button currentCloseButton = CloseButton;
            navigation.Default = inputFieldContainer;
            inputFieldContainer.Root.Navigation(navigation)
                .Down(confirmButton)
                .Up(currentCloseButton);
            
            confirmButton.Navigation(navigation)
                .Right(cancelButton)
                .Up(inputFieldContainer);
            
            cancelButton.Navigation(navigation)
                .Left(confirmButton)
                .Up(inputFieldContainer);

            currentCloseButton?.Navigation(navigation)
                .Down(inputFieldContainer);
        }
    }
}
