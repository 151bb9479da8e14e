/*
 * A dialog that asks for one line of text. The constructor instantiates the dialog's layout asset,
 * fills the title, description and confirm label, and wires both buttons; SetUpNavigation then
 * links the text field and the buttons for directional navigation. Confirm passes the current text
 * to onConfirm before closing with that same text.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    /// <summary>
    /// Asks for one line of text (e.g. a preset name); confirm hands the text on and closes with
    /// it, cancel closes without a value.
    /// </summary>
    public class InputFieldDialog : UitkDialog
    {
        public override VisualElement Root { get; }

        private readonly TextFieldContainer inputFieldContainer;
        private readonly Button confirmButton;
        private readonly Button cancelButton;

        public InputFieldDialog(string title, string description, string confirmText, Action<string> onConfirm)
        {
            Root = UitkScreensManager.Instance.GetDialogAsset<InputFieldDialog>().Instantiate();

            Root.Q<Label>("Title").SetTextOrHide(title);
            Root.Q<Label>("Description").SetTextOrHide(description);
            inputFieldContainer = new TextFieldContainer(Root.AssertQ("InputFieldContainer"));
            confirmButton = Root.Q<Button>("ConfirmButton");
            cancelButton = Root.Q<Button>("CancelButton");
            confirmButton.text = confirmText;

            // onConfirm runs before Close, and both read the field at click time; an empty field
            // gives an empty string, never null.
            confirmButton.Clicked(() =>
            {
                onConfirm?.Invoke(inputFieldContainer.Text);
                Close(inputFieldContainer.Text);
            });
            cancelButton.Clicked(Close);
            ReScan();
        }

        /// <summary>
        /// Focus starts on the text field; down from it reaches confirm, left and right move
        /// between the buttons, and up from either returns to the field.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            navigation.Default = inputFieldContainer;
            inputFieldContainer.Root.Navigation(navigation).Down(confirmButton);
            confirmButton.Navigation(navigation).Right(cancelButton).Up(inputFieldContainer);
            cancelButton.Navigation(navigation).Left(confirmButton).Up(inputFieldContainer);
        }
    }
}
