/*
 * Shared base for the login box. It builds two canvas-coloured wrappers: a top area for the inputs
 * and login button, and a social area below for the alternative sign-in buttons. Subclasses create
 * the elements in InitElements and place them vertically in VerticalPosition. The view switches
 * between a Login state showing the email field and a Password state showing the password field.
 * Outside code reads the entries through the properties, pushes validation results through
 * OnValidation, changes state with SetState, and hears back through the public actions.
 */
using System;
using Sydenor.Backend.Translation;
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

namespace Sydenor.UI.Login.LoginBox
{
    public abstract class LoginBoxViewBase : UIView
    {
        protected const string FacebookLoginIcon = "Images/Icons/icon-facebook";
        protected const string AppleLoginIcon = "Images/Icons/icon-apple";

        /// <summary>
        /// InputHeight is shared by both inputs and the login button. IconSize is the square side
        /// of the round social buttons, whose corner radius is IconSize / 2 = 36.
        /// </summary>
        protected const int InputHeight = 88;
        protected const int IconSize = 72;
        public Action LoginButtonClicked;
        public Action ForgottenPasswordButtonClicked;
		public Action StateChanged;
        
        public UIErrorHighlightedInputField EmailInput;
        public UIErrorHighlightedInputField PasswordInput;
        public UISwitch RememberCheckbox;
        public UILabel RememberLabel;
        public UILabel OrLoginWith;
        public SimpleButton LoginButton;
        public UIButton FacebookLoginButton;
        public UIButton AppleLoginButton;

        /// <summary>
        /// Decides which inputs, rows and wrappers are hidden on each layout pass. Set through
        /// SetState.
        /// </summary>
        public LoginViewState currentState;

        public UIView topWrapper;
        public UIView socialWrapper;

        public bool IsRememberMeOn
        {
            get { return RememberCheckbox != null && RememberCheckbox.IsOn; }
        }

        public string EmailText
        {
            // Email is trimmed of surrounding whitespace, while the password is returned as typed.
            // Both give an empty string before the inputs exist.
            get { return EmailInput != null ? EmailInput.Text.Trim() : string.Empty; }
        }

        public string PasswordText
        {
            get { return PasswordInput != null ? PasswordInput.Text : string.Empty; }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The wrappers must exist before InitElements, because the inputs, login button and
            // social buttons are parented under them.
            topWrapper = UIRect.Create<UIView>(transform, "topWrapper");
            topWrapper.BackgroundColor = Colors.Design3.Background.Canvas;
            socialWrapper= UIRect.Create<UIView>(transform, "socialWrapper");
            socialWrapper.BackgroundColor = Colors.Design3.Background.Canvas;
            
            OrLoginWith = LabelFactory.Design3.Create(socialWrapper.transform, "OrLoginWith", LabelStyles.Text24, Colors.Design3.Text.Muted, Backend.Translation.I18n.Get("LoginWith"));

            // Layout reads the inputs, switch, label, login button and social buttons directly, so
            // the subclass has to create all of them here.
            InitElements();
        }

        protected abstract void InitElements();

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Fixed sizes: the top area is 368 high, and the social area is 136 high and starts 16
            // below it.
            topWrapper.Height = 368;
            topWrapper.Width = Width;
            socialWrapper.Top = topWrapper.Bottom + 16;
            socialWrapper.Height = 136;
            socialWrapper.Width = Width;
            // Hidden outside the Login state, on tvOS, or when both social buttons are hidden. The
            // subclass uses this flag to choose the box height.
            socialWrapper.Hidden = currentState != LoginViewState.Login || Platform.IsTvOs || (AppleLoginButton.Hidden && FacebookLoginButton.Hidden);
            // Must run before VerticalPosition, which reads the heights and hidden flags set here.
            UpdateInnerWidth();
            VerticalPosition();
        }

        protected abstract void VerticalPosition();

        protected virtual void InitCredentialInputs()
        {
            EmailInput = InputFieldFactory.CreateErrorHighlighted(topWrapper.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            EmailInput.name = "EmailInput";
            SetInputStyle(EmailInput);
            EmailInput.OnValueChanged.AddListener(_ =>
            {
                // Each text change re-runs the subclass vertical placement.
                VerticalPosition();
            });

            EmailInput.PlaceholderText = Backend.Translation.I18n.Other.Get("signupEmailPlaceholder");

            PasswordInput = InputFieldFactory.CreateErrorHighlighted(topWrapper.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            PasswordInput.name = "PasswordInput";
            SetInputStyle(PasswordInput);
            PasswordInput.OnValueChanged.AddListener(_ =>
            {
                VerticalPosition();
            });

            PasswordInput.PlaceholderText = Backend.Translation.I18n.Other.Get("loginPasswordField");
            // Masks the typed characters.
            PasswordInput.ContentType = TMP_InputField.ContentType.Password;
        }

        protected void InitRememberCheckbox()
        {
            RememberCheckbox = ToggleFactory.Design3.Create(transform, "RememberCheckbox", SwitchStyles.Medium);
            // Starts switched on, so IsRememberMeOn is true until the user turns it off.
            RememberCheckbox.IsOn = true;
            RememberCheckbox.OnBackgroundColor = Colors.Design3.Background.Subtle;
            RememberCheckbox.OffBackgroundColor = Colors.Design3.Background.Default;
            RememberLabel = LabelFactory.Design3.Create(transform, "RememberLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Muted, Backend.Translation.I18n.Other.Get("loginRememberMeCheckbox"));
            RememberLabel.TrimSize();
            RememberLabel.CenterY = RememberCheckbox.CenterY;
        }

        protected void InitLoginButton()
        {
            LoginButton = ButtonFactory.Design3.Create(topWrapper.transform, "LoginButton", ButtonStyles.Accent.XLarge, Backend.Translation.I18n.General.Get("continueButton").ToUpper(), null, true, () => DoLogin());

            FacebookLoginButton = ButtonFactory.Design3.Create(socialWrapper.transform, "FacebookLoginButton", ButtonStyles.PageViewButton.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconOnly)), null, Resources.Load<Sprite>(FacebookLoginIcon));
            FacebookLoginButton.Size = new Vector2(IconSize, IconSize);
            FacebookLoginButton.SetCornerRadius(IconSize / 2);

            AppleLoginButton = ButtonFactory.Design3.Create(socialWrapper.transform, "AppleLoginButton", ButtonStyles.PageViewButton.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconOnly)), null, Resources.Load<Sprite>(AppleLoginIcon));
            AppleLoginButton.name = "AppleLoginButton";
            AppleLoginButton.Size = new Vector2(IconSize, IconSize);
            AppleLoginButton.SetCornerRadius(IconSize / 2);
        }

        protected virtual void UpdateInnerWidth()
        {
            EmailInput.Width = 824;
            EmailInput.Height = InputHeight;
            // Both inputs are 824 wide and centred; only the one matching the state is visible, so
            // they share one area. In a 1000-wide box, CenterX = 500 gives Left = 88 and Right =
            // 912.
            EmailInput.CenterX = Width / 2f;
            EmailInput.Hidden = currentState != LoginViewState.Login;

            PasswordInput.Width = 824;
            PasswordInput.Height = InputHeight;
            PasswordInput.CenterX = Width / 2f;
            PasswordInput.Hidden = !(currentState == LoginViewState.Password);
    
            LoginButton.Width = 320;
            LoginButton.Height = InputHeight;
            // Right-aligns with whichever input is shown. Continuing the 1000-wide example, Right
            // = 912 and Left = 592.
            LoginButton.Right = currentState == LoginViewState.Login ? EmailInput.Right : PasswordInput.Right;

            // The chained assignment hides both the switch and its label outside the Login state.
            RememberCheckbox.Hidden = RememberLabel.Hidden = (currentState != LoginViewState.Login);
            if (RememberCheckbox != null && RememberLabel != null)
            {
                RememberCheckbox.Left = EmailInput.Left;
                RememberLabel.Left = RememberCheckbox.Right + 8;
            }
        }

        /// <summary>
        /// Reads errors under the keys "username" and "password". A null message clears a field's
        /// error, and any other value marks it. The full layout then reruns, so rows can move for
        /// the error text.
        /// </summary>
        public void OnValidation(InputValidator validator)
		{
			var emailError = validator.GetErrorMessage("username");
			EmailInput.SetError(emailError != null, emailError);
            var passwordError = validator.GetErrorMessage("password");
			PasswordInput.SetError(passwordError != null, passwordError);
            LayoutChildren();
		}

        protected virtual void DoLogin()
        {
            LoginButtonClicked?.Invoke();
        }
        
        /// <summary>
        /// Applied at creation and again on each state switch. It resets the field to the bold
        /// style, square corners and a 2-wide secondary border.
        /// </summary>
        private void SetInputStyle(UIInputField inputField)
        {
            InputFieldFactory.Design3.Style(inputField, InputFieldStyles.NormalBold);
            inputField.SetCornerRadius(0);
            inputField.BorderColor = Colors.Design3.Border.Secondary;
            inputField.BorderWidth = 2;
            inputField.AlwaysShowPlaceholder = false;
        }

        /// <summary>
        /// Sets the button caption and restyles the input that becomes active, then raises
        /// StateChanged. Positions and hidden flags are deferred to the next layout pass through
        /// NeedsLayoutChildren. The Password state also sets the height to the top area
        /// immediately. States other than the two cases only update currentState and raise the
        /// events.
        /// </summary>
        public void SetState(LoginViewState state)
        {
            currentState = state;
            switch (state)
            {
                case LoginViewState.Login:
                    LoginButton.Text = I18n.General.Get("continueButton").ToUpper();
                    LoginButton.SetPreferredSize();
                    SetInputStyle(EmailInput);
                    break;

                case LoginViewState.Password:
                    LoginButton.Text = I18n.Other.Get("loginLoginButton").ToUpper();
                    LoginButton.SetPreferredSize();
                    SetInputStyle(PasswordInput);
                    Height = topWrapper.Height;
                    break;
            }

            StateChanged?.Invoke();
            NeedsLayoutChildren = true;
        }
    }
}
