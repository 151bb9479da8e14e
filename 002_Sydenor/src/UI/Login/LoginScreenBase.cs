/*
 * Builds the login screen's view: a title and subtitle, a row of remembered accounts, the login
 * box, a language dropdown, a version label, a link button and a close button. Each control is
 * wired to a LoginScreenController that Awake attaches to the same object. The currentState field
 * decides the layout. SetState switches between the email step (Login) and the Password step and
 * asks for a relayout. LayoutChildren hides the header row and the user list outside Login, and
 * centers the title block beside the login box.
 */
#region diagnostic

#pragma warning disable 0642 //Possible mistaken empty statement

#endregion

#region usings

using System;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Login.LoginBox;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI.Util;
using UnityEngine.EventSystems;

#endregion

namespace Sydenor.UI.Login
{
    public abstract partial class LoginScreenBase :
        BaseSignUpScreen,
        IScaling<LoginScreenScaling>
    {
        /// <summary>
        /// Cap on account pages shown side by side; LayoutChildren uses it to size
        /// UserList.VisiblePageCount and the list width.
        /// </summary>
        public const int MaxUsersOnScreen = 3;

        protected LoginScreenController ScreenController;
        protected UserListView          UserList;

        protected UILabel VersionLabel;

        protected LoginBoxView LoginBox;

        protected UIDropdown LanguageDropdown;

        protected UIView  Splitter;
        protected UILabel LogInToSydenorTitle;
        protected UILabel LogInToSydenorSubTitle;

        protected   UIButton     closeButton;
        protected   UIButton     urlButton;
        
        /// <summary>
        /// Read by LayoutChildren, OnLoginButtonClicked and OnCloseButtonClicked; change it through
        /// SetState so LoginBox gets the same state and layout runs again.
        /// </summary>
        public LoginViewState currentState = LoginViewState.Login;
        
        /// <summary>
        /// Invoked by the close button only in the Login state; the controller sets it to quit the
        /// application.
        /// </summary>
        public Action CloseButtonClicked { get; set; }

        /// <summary>
        /// Initialize subscribes ScreenController methods as listeners, so it relies on this
        /// component having been added here.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            ScreenController = this.AddComponent<LoginScreenController>();
        }

        protected override void Initialize() {
            base.Initialize();

            LogInToSydenorTitle    = LabelFactory.Design3.Create(transform, "LogInToSydenorTitle", LabelStyles.Display72, Colors.White, I18n.Get("LoginToSydenorTitleLabel"));
            LogInToSydenorSubTitle = LabelFactory.Design3.Create(transform, "LogInToSydenorSubTitle", LabelStyles.Text32Bold, Colors.Design3.Text.Muted, I18n.Get("LoginToSydenorSubtitleLabel"));

            urlButton = ButtonFactory.Design3.Create(transform, "urlButton", ButtonStyles.TextLinkButton,
                I18n.Get("LoginUrlButtonTitle"), null, true);
            LabelFactory.Design3
                        .Style(urlButton.Label, LabelStyles.Text32Bold);
            
            // The sign-up link button is shown only on desktop; SetState repeats this rule when
            // returning to Login and hides it for Password.
            urlButton.Active = Platform.IsDesktop;

            urlButton.OnClick.AddListener(ScreenController.OpenSydenorUrl);

            // The started and failed callbacks both hand the validator to the login box, so field
            // errors refresh when an attempt begins and again after validation or login fails.
            ScreenController.LoginWithEmailStarted = () => {
                                                         LoginBox.OnValidation(ScreenController.LoginInputValidator);
                                                     };

            ScreenController.LoginWithEmailFailed = () => {
                                                        LoginBox.OnValidation(ScreenController.LoginInputValidator);
                                                     };

            UserList               = UIRect.Create<UserListView>(transform, "UserList");
            UserList.UserSelected  = OnUserSelected;
            UserList.UserRemoved   = OnUserRemoved;
            UserList.LastItemRemoved = OnLastItemRemoved;
            // LayoutChildren overwrites this with 180 on every pass, so this value only matters
            // before the first layout.
            UserList.Height = 126;
            UserList.PageInsets = new Insets(12f, 0f, 12f, 0f);

            InitLoginBox();

            VersionLabel     = LabelFactory.Design3.Create(transform, "VersionLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Disabled, "v" + AppConfig.Version);
            VersionLabel.name = "VersionLabel";
            VersionLabel.Alignment = TextAnchor.UpperRight;

            Splitter = UIRect.Create<UIView>(transform, "Splitter");
            Splitter.BackgroundColor = Colors.Design3.Text.Disabled;

            LanguageDropdown = DropdownFactory.Create(RectTransform, "LanguageDropdown", ButtonSize.Plain);
            LanguageDropdown.SetItems(I18n.Instance.SupportedLangLongs);
            // The controller maps the chosen index into SupportedLangs, so SupportedLangLongs and
            // SupportedLangs must list languages in the same order.
            LanguageDropdown.SelectedIndex = I18n.Instance.SupportedLangLongs.IndexOf(I18n.Instance.LangLong);
            LanguageDropdown.OnValueChanged.AddListener(ScreenController.LanguageChanged);
            
            WaitingScreen = UIRect.Create<UIWaitingIndicatorView>(transform, "WaitingScreen");
            WaitingScreen.SetTarget(this);

            closeButton = CreateCloseButton(transform, "closeButton");
            // Starts active only on desktop; SetState(Password) turns it on for every platform.
            closeButton.Active = Platform.IsDesktop;
        }

        private void InitLoginBox() {
            LoginBox = UIRect.Create<LoginBoxView>(transform, "LoginBox");
            // LoginBox.Top is centered on the box height, so any height change has to trigger a
            // new layout.
            LoginBox.HeightChanged = () => { NeedsLayoutChildren = true; };
            LoginBox.LoginButtonClicked = OnLoginButtonClicked;
            LoginBox.ForgottenPasswordButtonClicked = ScreenController.ForgottenPassword;
            // Both social buttons start hidden. Facebook is shown on mobile and Apple only on iOS,
            // and both open the same socials login page.
            LoginBox.AppleLoginButton.Hidden = true;
            LoginBox.FacebookLoginButton.Hidden = true;

            if (Platform.IsMobile)
            {
                LoginBox.FacebookLoginButton.Hidden = false;
                LoginBox.FacebookLoginButton.OnClick.AddListener(ScreenController.OpenSocialsLoginPage);
            }
            
            if (Platform.IsIos)
            {
                LoginBox.AppleLoginButton.Hidden = false;
                LoginBox.AppleLoginButton.OnClick.AddListener(ScreenController.OpenSocialsLoginPage);
            }

            // This fixed width feeds the horizontal centering of the title and login box in
            // LayoutChildren.
            LoginBox.Width = 984;
        }

        /// <summary>
        /// Called by the controller after a failed remembered-account login; the list is reloaded
        /// and then OnUserReload requests a layout.
        /// </summary>
        public void ReloadUserList()
        {
            UserList.ReloadUsers();
            OnUserReload();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            closeButton.Right = Width - 40;
            
            LogInToSydenorTitle.TrimSize(552);
            LogInToSydenorSubTitle.TrimSize(552);

            // Outside the Login state the user list is hidden and its area is left out of the
            // vertical centering below.
            UserList.Hidden = currentState != LoginViewState.Login;
            var scrollViewHeight = UserList.PageCount > 0 && !UserList.Hidden ? UserList.Height + 64 : 0;
            // Centers the title, the 32 gap, the subtitle and the list area as one block. Example:
            // Height 1080, title 100, subtitle 50, list 180 + 64 = 244 gives (1080 - 426) / 2 =
            // 327.
            LogInToSydenorTitle.Top = (Height
                                 - (LogInToSydenorTitle.Height + LogInToSydenorSubTitle.Height + 32 + scrollViewHeight)) / 2;
            LogInToSydenorSubTitle.Top = LogInToSydenorTitle.Bottom + 32;
            
            LanguageDropdown.Size = new Vector2( 210, 72);
            LanguageDropdown.Top = 59;
            // The dropdown sits 40 left of the close button when that button is active, otherwise
            // 40 from the right edge.
            LanguageDropdown.Right = closeButton.Active ? closeButton.Left - 40 : Width - 40;
            // A radius of half the height (72 gives 36) makes the dropdown pill-shaped.
            LanguageDropdown.SetCornerRadius(LanguageDropdown.Height / 2);
            LanguageDropdown.Hidden = currentState != LoginViewState.Login;

            closeButton.CenterY = LanguageDropdown.CenterY;
            
            // The header row is chained right to left: dropdown, splitter 14 to its left, version
            // label 14 further left, all on one center line.
            Splitter.Size = new Vector2(2, 59);
            Splitter.CenterY = LanguageDropdown.CenterY;
            Splitter.Right = LanguageDropdown.Left - 14;
            Splitter.Hidden = currentState != LoginViewState.Login;

            VersionLabel.TrimSize();
            VersionLabel.CenterY = LanguageDropdown.CenterY;
            VersionLabel.Right = Splitter.Left - 14;
            logoImage.CenterY = VersionLabel.CenterY;
            logoImage.Left = 40;
            VersionLabel.Hidden = currentState != LoginViewState.Login;

            UserList.Top = LogInToSydenorSubTitle.Bottom + 64;
            // At most three remembered accounts are visible at once.
            UserList.VisiblePageCount = Mathf.Min(MaxUsersOnScreen, UserList.PageCount);
            // Each page is 124 wide plus its left and right insets (12 + 12), so 148; three
            // accounts give 444, capped at the screen width.
            var itemWidth = 124 + UserList.PageInsets.leftRight;
            UserList.Width = Mathf.Min(Width, UserList.VisiblePageCount * itemWidth);
            UserList.Height = 180;
            UserList.IsDampingDisabled = true;

            // Centers title and login box as a pair with a 168 gap. Example: Width 1920, box 984,
            // title 552 gives (1920 - 1704) / 2 = 108.
            LogInToSydenorTitle.Left = (Width - (LoginBox.Width + LogInToSydenorTitle.Width + 168)) / 2;
            LogInToSydenorSubTitle.Left = LogInToSydenorTitle.Left;

            LoginBox.Top = (Height - LoginBox.Height) / 2;
            LoginBox.Left = LogInToSydenorTitle.Right + 168;

            UserList.Left = LogInToSydenorTitle.Left;
            UserList.Top = LogInToSydenorSubTitle.Bottom + 64;
            
            // Puts the link button at the end of the subtitle text: x and y come from the top-left
            // of its last character, then its bottom is aligned with the subtitle's bottom.
            var urlButtonPosition = FindUrlButtonPosition();
            urlButton.Position = new Vector2(LogInToSydenorSubTitle.Left + urlButtonPosition.x, LogInToSydenorSubTitle.Top - urlButtonPosition.y);
            urlButton.Bottom = LogInToSydenorSubTitle.Bottom;
        }

        /// <summary>
        /// The removed account's uid is ignored here; subclasses may override, and the base only
        /// requests a relayout.
        /// </summary>
        protected virtual void OnUserRemoved(string firebaseUid)
        {
            OnUserReload();
        }

        protected virtual void OnLastItemRemoved()
        {
            NeedsLayoutChildren = true;
        }

        protected virtual void OnUserReload()
        {
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// async void event handler; the lambda lets DoLoginWith start the remembered-account login
        /// itself.
        /// </summary>
        private async void OnUserSelected(string firebaseUid) {
            await DoLoginWith(() => ScreenController.LoginWithFirebaseUid(firebaseUid));
        }

        /// <summary>
        /// In Login the button checks the email behind the waiting indicator, and in Password it
        /// runs the credential login. Any other state does nothing.
        /// </summary>
        private async void OnLoginButtonClicked() {
            if (currentState == LoginViewState.Login)
            {
                ShowWaitingScreen();
                await ScreenController.EnterEmail(LoginBox.EmailText);
                HideWaitingScreen();

                return;
            }

            if (currentState == LoginViewState.Password)
                await DoLoginWith(() => ScreenController.LoginWithEmail(LoginBox.EmailText, LoginBox.PasswordText, LoginBox.IsRememberMeOn));
        }

        /// <summary>
        /// In the Login state it raises CloseButtonClicked; in any other state it dispatches a
        /// LogoutCommand instead.
        /// </summary>
        private void OnCloseButtonClicked()
        {
            if (currentState == LoginViewState.Login)
                CloseButtonClicked?.Invoke();
            else
                UIController.Instance.AppCommandDispatcher.Dispatch(new LogoutCommand());
        }

        private UIButton CreateCloseButton(Transform parent, string name)
        {
            var button = ButtonFactory.Design3.Create(parent, name, ButtonStyles.Close.LargeDark, null, Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"), true, OnCloseButtonClicked);
            // Created inactive; Initialize and SetState decide when it becomes visible.
            button.Active = false;
            return button;
        }

        public void ShowErrorToastMessage(string localazyKey)
        {
            // The argument is an I18n key, so callers pass keys such as LoginCheckEmailError, not
            // display text.
            var toast = new Sydenor.UI.UIToolkit.Toasts.Toast(I18n.Get(localazyKey), ToastStyle.Error);
            toast.Show(default, true);
        }

        /// <summary>
        /// Sets the titles and link visibility for the new state, then refreshes navigation and
        /// marks layout dirty so the visibility rules in LayoutChildren apply.
        /// </summary>
        public void SetState(LoginViewState state)
        {
            currentState = state;
            LoginBox.SetState(currentState);

            if (state == LoginViewState.Login)
            {
                LogInToSydenorTitle.Text    = I18n.Get("LoginToSydenorTitleLabel");
                // Desktop and mobile use different subtitle keys, so the mobile text does not have
                // to mention the desktop-only link.
                LogInToSydenorSubTitle.Text = Platform.IsDesktop 
                                          ? I18n.Get("LoginToSydenorSubtitleLabel")
                                          : I18n.Get("LoginToSydenorSubtitleLabelMobile");
                urlButton.Active = Platform.IsDesktop;
            }
            else if (state == LoginViewState.Password)
            {
                LogInToSydenorTitle.Text    = I18n.Get("LoginProfileNotSetTitle");
                LogInToSydenorSubTitle.Text = I18n.Get("LoginEnterPassword");
                
                urlButton.Active = false;
                // The close button is forced on in Password on every platform, so it can take the
                // user back through LogoutCommand.
                closeButton.Active = true;
            }

            UpdateNavigation();
            NeedsLayoutChildren = true;
        }

        private Vector3 FindUrlButtonPosition()
        {
            // The mesh is rebuilt first so textInfo matches the current subtitle text before
            // character positions are read.
            LogInToSydenorSubTitle.TextComponent.ForceMeshUpdate();
            // Indexes the last character of the desktop subtitle string; for a 40-character string
            // that is index 39.
            var urlButtonTextCharIdx = I18n.Get("LoginToSydenorSubtitleLabel").Length - 1;

            return LogInToSydenorSubTitle.TextComponent.textInfo.characterInfo[urlButtonTextCharIdx].topLeft;
        }
    }
}
