/*
 * A modal dialog asks for a race password in a masked input field, hands any non-empty entry to
 * SubmitPasswordAction and then closes. Initialize builds the title, the cancel and OK buttons and
 * the field, and both the OK button and the Enter key lead to Submit. SetPreferredSize grows the
 * base height to fit the field, and LayoutChildren places the field under the title.
 * UpdateNavigation wires directional focus between the field, the dialog buttons and the close
 * button.
 */
using Sydenor.Backend.Translation;
using System;
using System.Linq;
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Event.Dialogs
{
    public class RacePasswordDialog : Design3Dialog
    {
        public UIInputField PasswordInput { get; private set; }
        /// <summary>
        /// Receives the entered text; if it is unset, Submit still hides the dialog but the text
        /// goes nowhere.
        /// </summary>
        public Action<string> SubmitPasswordAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Other.Get("racePasswordDialogTitle"));

            SetCancellable();

            AddCancelButton(I18n.General.Get("cancelButton"));
            AddButton(I18n.General.Get("okButton"), DialogActionStyle.Default, Submit);

            PasswordInput = InputFieldFactory.Design3.Create(transform, "PasswordInput", InputFieldStyles.CompactBold);
            PasswordInput.ContentType = TMP_InputField.ContentType.Password;
            PasswordInput.OnEnterPressed.AddListener(_ => Submit());
            // Focuses the field at once so the user can type without first selecting it.
            PasswordInput.InputFieldComponent.Select();
        }

        private void Submit()
        {
            // Empty input is ignored and the dialog stays open, so OK and Enter do nothing until
            // something is typed.
            if (PasswordInput.Text.IsNullOrEmpty())
            {
                return;
            }

            SubmitPasswordAction?.Invoke(PasswordInput.Text);
            this.HideDialog();
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            // Adds room for the field plus one gap; LayoutChildren relies on this space when it
            // puts the field under the title.
            Height += PasswordInput.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PasswordInput.Width = Width - Insets.leftRight;
            PasswordInput.Left = Insets.left;
            PasswordInput.Top = titleLabel.Bottom + VerticalSpacing;
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            base.UpdateNavigation(navigation);

            var passwordInput = navigation.Add(PasswordInput.InputFieldComponent);

            var buttons = Buttons
                          .Select(button => navigation.Add(button.ButtonComponent))
                          .ToList();

            // The last button is the target for down, left and right from the field, and it is
            // null when there are no buttons.
            var lastButtonNode = buttons.LastOrDefault();

            // Only an active close button is registered; otherwise null is passed to Add.
            var closeButton = navigation.Add(CloseButton != null && CloseButton.Active ? CloseButton.ButtonComponent : null);

            // Set navigation for password input
            passwordInput
                    .Down(lastButtonNode)
                    .Up(closeButton)
                    .Right(lastButtonNode)
                    .Left(lastButtonNode);

            // Set navigation for button rows
            buttons.ForEach(x => x.Up(passwordInput));
            
            // Set navigation for close button
            closeButton?.Down(passwordInput);
            
            // Set default navigation placement
            navigation.Default = passwordInput;

            navigation.UpdateTopology();
        }
    }
}
