/*
 * Drives the login screen: Awake pulls services from the IoC container and Start binds to the
 * LoginScreenBase, sets the Login state and may push onboarding. Email login is two steps.
 * EnterEmail validates the address and asks the backend whether it exists, then either switches
 * the screen to Password or pushes the no-account screen. LoginWithEmail then validates both
 * fields and signs in. LoginWithFirebaseUid serves remembered accounts. A successful login
 * dispatches navigation to the startup screen; failures become localized error toasts and failure
 * analytics events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.Analytics;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager.Exceptions;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.AccountPortal;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Login.Onboarding;
using Sydenor.UI.Login.SignUp.UnfinishedAccount;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using UnityEngine;
using Random = System.Random;
using Sydenor.Backend.Auth.OAuth2;
using Debug = UnityEngine.Debug;

namespace Sydenor.UI.Login
{
    public class LoginScreenController : AppScreenController
    {
        private ILoginAnalyticsEventManager loginAnalyticsEventManager;
        /// <summary>
        /// How long ShowErrorNotification keeps an error toast on screen.
        /// </summary>
        private const float ErrorMessageTimeoutSeconds = 12.0f;
        private SydenorUrlProvider urlProvider;
        /// <summary>
        /// The last toast shown by ShowErrorNotification, kept so the next attempt can hide it;
        /// toasts from screen.ShowErrorToastMessage are not tracked here.
        /// </summary>
        private Toast errorNotification;

        private LoginScreenBase screen;

        private ILoginManager loginManager;
        private AppSettingsManager appSettingsManager;
        private SydenorUrlProvider sydenorUrlProvider;
        private I18n i18N;
        private string[] supportedLangs;

        /// <summary>
        /// Both callbacks are set by the screen so the login box redraws validation results.
        /// </summary>
        public Action LoginWithEmailStarted;
        public Action LoginWithEmailFailed;

        /// <summary>
        /// Created in Start; EnterEmail and LoginWithEmail dereference it, so they rely on Start
        /// having run.
        /// </summary>
        public LoginInputValidator LoginInputValidator;

        protected override void Awake() {
            base.Awake();
            SetCrashHandlerScreenName("login");

            loginManager       = Caliburn.Micro.IoC.Get<ILoginManager>();
            appSettingsManager = Caliburn.Micro.IoC.Get<AppSettingsManager>();

            loginAnalyticsEventManager = Caliburn.Micro.IoC.Get<ILoginAnalyticsEventManager>();

            sydenorUrlProvider = Caliburn.Micro.IoC.Get<SydenorUrlProvider>();

            urlProvider = Caliburn.Micro.IoC.Get<SydenorUrlProvider>();

            i18N           = I18n.Instance;
            // Cached so LanguageChanged can turn a dropdown index into a language code.
            supportedLangs = i18N.SupportedLangs;
        }

        protected override void Start() {
            base.Start();
            screen                  = this.GetScreen<LoginScreenBase>();
            // The close button quits the application while the screen is in the Login state.
            screen.CloseButtonClicked = Exit;

            LoginInputValidator = new LoginInputValidator();
            screen.SetState(LoginViewState.Login);
            // Runs after SetState so the screen already shows its Login texts beneath any
            // onboarding screen.
            TryShowOnboarding();
        }

        public void OpenSydenorUrl()
        {
            UIUtils.OpenUrl(sydenorUrlProvider.GetPublicUrl(AccountPortalPublicUrl.SignUp));
        }
        
        public async Task LoginWithFirebaseUid(string firebaseUid)
        {
            DismissPasswordToastNotifications();
            
            try
            {
                var userInfo = await loginManager.LoginUserByFirebaseUid(firebaseUid);

                await Task.Delay(1);
                
                // The analytics call is not awaited, so navigation does not wait for it.
                loginAnalyticsEventManager.SendLoginSucceededAsync(AuthType.UserId, userInfo).AsyncCall();
                FinishLogin();
            }
            catch
            {
                screen.ReloadUserList();
                loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.UserId).AsyncCall();

                screen.ShowErrorToastMessage("LoginCheckEmailError");
            }
        }

        /// <summary>
        /// Only the username goes to the validator; an invalid address raises LoginWithEmailFailed
        /// and returns before any backend call.
        /// </summary>
        public async Task EnterEmail(string userEmail) {
            LoginWithEmailStarted?.Invoke();

            var language = new Dictionary<string, string> {
                {"username", userEmail},
            };

            try {

                var valid = LoginInputValidator.ValidateAll(language);

                if (!valid)
                {
                    LoginWithEmailFailed?.Invoke();
                    return;
                }

                var userExists = await loginManager.CheckUserEmailAsync(userEmail);

                if (userExists)
                {
                    screen.SetState(LoginViewState.Password);
                    return;
                }
                
                TryShowNoAccountScreen(userEmail);
            }
            catch (System.Net.Http.HttpRequestException nex)
            {
                screen.ShowErrorToastMessage("LoginCheckEmailError");
                log.Warn(nex, "Network error occured during email validation.");
            }
            catch (OperationCanceledException cex)
            {
                log.Warn(cex, "Email validation cancelled.");
            }
            catch (Exception ex)
            {
                screen.ShowErrorToastMessage("LoginCheckEmailGeneralError");
                log.Warn(ex, "Email validation error.");
            }
        }

        public async Task LoginWithEmail(string userEmail, string password, bool rememberMe) {
            // Hides any earlier error toast so that at most one tracked toast stays on screen.
            DismissPasswordToastNotifications();
            
            LoginWithEmailStarted?.Invoke();

            var language = new Dictionary<string, string> {
                {"username", userEmail},
                {"password", password},
            };

            try {

                var valid = LoginInputValidator.ValidateAll(language);

                if (!valid)
                {
                    LoginWithEmailFailed?.Invoke();
                    return;
                }

                var userInfo = await loginManager.LoginByPassword(userEmail, password, rememberMe);

                loginAnalyticsEventManager.SendLoginSucceededAsync(AuthType.EmailPass, userInfo).AsyncCall();
                
                FinishLogin();
            }
            catch (Exception ex) {
                OAuthProviderExceptionHandling(ex, LoginType.CredentialsLogin);
                loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.EmailPass, ex.ToAnalyticReasonMessage()).AsyncCall();
                LoginWithEmailFailed?.Invoke();
            }
        }

        public void LanguageChanged(int index)
        {
            DismissPasswordToastNotifications();
            // The index comes from the dropdown; one outside supportedLangs throws
            // IndexOutOfRangeException.
            var lang = supportedLangs[index];

            i18N.SetLang(lang);

            // Store language to be applied after reset
            appSettingsManager.Save(s => { s.LocalFallbackLanguage = lang; });

            messenger.PublishOnBackgroundThread(new BasicSelectedLanguageChangedMessage(lang));

            ReloadLogin();
        }

        public void ForgottenPassword()
        {
            DismissPasswordToastNotifications();
            UIUtils.OpenUrl(urlProvider.GetPublicUrl(AccountPortalPublicUrl.PasswordReset));
        }

        public void OpenSocialsLoginPage()
        {
            UIUtils.OpenUrl(urlProvider.GetPublicUrl(AccountPortalPublicUrl.SocialsLogin));
        }

        private void TryShowOnboarding() {
            var rememberedUsers = loginManager.GetRememberedUsers();
            // Onboarding is pushed only when no remembered users exist.
            if (0 < rememberedUsers.Count) 
                return;
            
            Screens.Push(UIScreen.CreateScreen<LoginOnboardingScreenBase, LoginOnboardingScreenBase, LoginOnboardingScreenBase, LoginOnboardingScreenBase>());
        }

        private void TryShowNoAccountScreen(string email) {
            // This local screen is the pushed unfinished-account screen, not the login screen
            // field.
            var screen = UIScreen.CreateScreen<UnfinishedAccountScreenBase, UnfinishedAccountScreenBase, UnfinishedAccountScreenBase, UnfinishedAccountScreenBase>();
            screen.Controller.ShowNoAccount(email);
            Screens.Push(screen);
        }

        private void DismissPasswordToastNotifications() {
            // Safe to call repeatedly; after the first call the field is null and nothing happens.
            if (errorNotification != null) {
                errorNotification.Hide();
                errorNotification = null;
            }
        }

        private void OAuthProviderExceptionHandling(System.Exception e, LoginType lt) {
            // Cases are matched top to bottom. Cancellation is logged with no toast; timeouts and
            // unknown errors show the generic loginError, and unknown errors are logged at Error
            // level.
            switch (e) {
                case OAuth2InvalidClientException _:
                    {
                        ShowErrorNotification(I18n.Other.Get("loginInvalidAppVersion"));
                        break;
                    }

                case OAuth2InvalidGrantException exception:
                    {
                        ShowErrorNotification(GetLocalizedAuthErrorMessage(exception));
                        break;
                    }

                case ApiGatewayValidationException apiGatewayValidationException:
                    {
                        ShowErrorNotification(GetLocalizedAuthErrorMessage(apiGatewayValidationException));
                        break;
                    }

                case OperationCanceledException _:
                    {
                        log.Warn("AuthProvider for {LoginType} cancelled", lt);
                        break;
                    }

                case TimeoutException _:
                    {
                        log.Warn("AuthProvider for {LoginType} timeout", lt);
                        ShowErrorNotification(I18n.Other.Get("loginError"));
                        break;
                    }

                default:
                    {
                        log.Error(e, "AuthProvider for {LoginType} finished by error: {Message}", lt, e.Message);
                        ShowErrorNotification(I18n.Other.Get("loginError"));
                        break;
                    }
            }
        }

        private static string GetLocalizedAuthErrorMessage(string errorCode)
        {
            // Maps backend error codes to messages; several codes share one. Example: USER_DELETED
            // gives the same invalid email or password text, and a null or unknown code falls
            // through to loginError.
            switch (errorCode)
            {
                case "INVALID_PASSWORD":
                case "INVALID_LOGIN_CREDENTIALS":
                case "USER_DELETED":
                    return I18n.Other.Get("loginInvalidEmailOrPasswordError");
                case "TOO_MANY_REQUESTS":
                    return I18n.Other.Get("LoginTooManyAttemptsErrorMessage");
                case "EMAIL_EXISTS":
                case "CREDENTIAL_ALREADY_IN_USE":
                    return I18n.Other.Get("signupAlreadySydenorUserByEmailAndPass", "sydenor.com");
                case "INVALID_EMAIL":
                    return I18n.Other.Get("signupEmailOnlyFieldError");
                case "USER_DISABLED":
                    return I18n.Other.Get("LoginUserDisabledErrorMessage");
            }

            return I18n.Other.Get("loginError");
        }

        private static string GetLocalizedAuthErrorMessage(OAuth2InvalidGrantException exception)
        {
            // The null-conditional read passes null for a missing exception, which maps to the
            // generic loginError message.
            return GetLocalizedAuthErrorMessage(exception?.Code);
        }

        private static string GetLocalizedAuthErrorMessage(ApiGatewayValidationException exception)
        {
            return GetLocalizedAuthErrorMessage(exception?.Error?.Code);
        }

        private void ShowErrorNotification(
            string text)
        {
            // Replaces the tracked toast reference; LoginWithEmail dismisses the previous one at
            // its start.
            errorNotification = new Toast(text, ToastStyle.Error);
            errorNotification.Show(TimeSpan.FromSeconds(ErrorMessageTimeoutSeconds));
        }

        private static void ReloadLogin() {
            // Same command as FinishLogin; after a language change the startup screen is entered
            // again.
            UIController.Instance.AppCommandDispatcher.Dispatch(new NavigateToStartUpScreenCommand());
        }

        private static void Exit() {
            // Bound as the screen's close action while in the Login state.
            ApplicationUtils.Quit();
        }

        private static void FinishLogin()
        {
            // Once login succeeds, navigation goes back to the startup screen command.
            UIController.Instance.AppCommandDispatcher.Dispatch(new NavigateToStartUpScreenCommand());
        }
    }
}
