/*
 * Concrete login box. It creates the credential inputs, the remember-me switch, the login and
 * social buttons, and a forgotten-password text button on top of the base view. It then places
 * them vertically for the current state. Pressing Enter in either input submits through DoLogin.
 * Each positioning pass ends by setting the box's own height and raising HeightChanged, so a
 * container can resize around it.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

// ReSharper disable once CheckNamespace
namespace Sydenor.UI.Login.LoginBox
{
    public class LoginBoxView : LoginBoxViewBase
    {
        public SimpleButton ForgottenPassword;

        /// <summary>
        /// Height of the UIView was changed.
        /// </summary>
        public Action HeightChanged;

        /// <summary>
        /// Runs from the base Initialize once both wrappers exist. InitLoginButton must run here
        /// because it also creates the Facebook and Apple buttons, which the base LayoutChildren
        /// reads.
        /// </summary>
        protected override void InitElements()
        {
            InitCredentialInputs();
            InitRememberCheckbox();
            InitLoginButton();
            InitForgottenPasswordButton();
        }

        protected override void InitCredentialInputs()
        {
            base.InitCredentialInputs();
            // Submits only when the flag passed with the Enter event is true.
            EmailInput.OnEnterPressed.AddListener(focused =>
            {
                if (focused)
                {
                    DoLogin();
                }
            });
            PasswordInput.OnEnterPressed.AddListener(focused =>
            {
                if (focused)
                {
                    DoLogin();
                }
            });
        }

        protected void InitForgottenPasswordButton()
        {
            // This is a muted text button with a trailing icon, parented to the box itself rather
            // than topWrapper. Clicks are forwarded through the base
            // ForgottenPasswordButtonClicked action.
            ForgottenPassword = ButtonFactory.Design3.Create(transform, "ForgottenPassword", ButtonStyles.TextButton.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText), buttonColors: ButtonStyles.TextButton.ButtonColors.With(text: new StateColors(Colors.Design3.Text.Muted))), Backend.Translation.I18n.Other.Get("loginForgottenPasswordButton").ToUpper(), Resources.Load<Sprite>("Images/Design3/Dialogs/icon-new-window"), true, () =>
            {
				ForgottenPasswordButtonClicked?.Invoke();
            });
        }

        protected override void VerticalPosition()
        {
            // Centres the input and login-button pair inside topWrapper. For example, with a
            // 368-high wrapper and both controls 88 high, Top = (368 - 176) / 2 = 96.
            EmailInput.Top = (topWrapper.Height - (EmailInput.Height + LoginButton.Height)) / 2;
            PasswordInput.Top = (topWrapper.Height - (PasswordInput.Height + LoginButton.Height)) / 2;
            // The row sits 52 below the password field, plus 12 more whenever the password error
            // label has text.
            RememberCheckbox.Top = PasswordInput.Bottom + 52 + (string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 0 : 12);
            RememberLabel.CenterY = RememberCheckbox.CenterY;
            LoginButton.CenterY = RememberLabel.CenterY;
            OrLoginWith.CenterY = socialWrapper.Height / 2;
            OrLoginWith.Left = RememberCheckbox.Left;
            EmailInput.BorderWidth = 2;
            PasswordInput.BorderWidth = 2;
            AppleLoginButton.CenterY = OrLoginWith.CenterY;
            FacebookLoginButton.CenterY = OrLoginWith.CenterY;

            // Social buttons align to the login button's right edge. A lone visible button takes
            // that edge. With both visible, Apple takes it and Facebook sits 32 to its left. With
            // both hidden, neither moves.
            if (AppleLoginButton.Hidden && !FacebookLoginButton.Hidden)
            {
                FacebookLoginButton.Right = LoginButton.Right;
            }

            if (FacebookLoginButton.Hidden && !AppleLoginButton.Hidden)
            {
                AppleLoginButton.Right = LoginButton.Right;
            }

            if (!FacebookLoginButton.Hidden && !AppleLoginButton.Hidden)
            {
                AppleLoginButton.Right = LoginButton.Right;
                FacebookLoginButton.Right = AppleLoginButton.Left - 32;
            }

            ForgottenPassword.CenterY = RememberLabel.CenterY;
            ForgottenPassword.Left = PasswordInput.Left;
            // Shown only in the Password state, and never on tvOS.
            ForgottenPassword.Hidden = currentState != LoginViewState.Password || Platform.IsTvOs;

            // In the Login state the box reaches the bottom of socialWrapper, unless that wrapper
            // is hidden. Otherwise it ends at topWrapper. With topWrapper at 0, visible socials
            // give 384 + 136 = 520, else 368.
            Height = currentState == LoginViewState.Login ? (socialWrapper.Hidden ? topWrapper.Bottom : socialWrapper.Bottom) : topWrapper.Bottom;
            HeightChanged?.Invoke();
        }
    }
}
