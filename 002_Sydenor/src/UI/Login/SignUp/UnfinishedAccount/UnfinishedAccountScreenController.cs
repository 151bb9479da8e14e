using Caliburn.Micro;
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Screens;
using static Sydenor.UI.Common.UIUtils;
using static Sydenor.Backend.Http.UrlProvider.AccountPortal.AccountPortalPublicUrl;
using static Sydenor.Backend.Http.UrlProvider.AccountPortal.AccountPortalAuthUrl;

namespace Sydenor.UI.Login.SignUp.UnfinishedAccount
{
    public class UnfinishedAccountScreenController : AppScreenController
    {
        /// <summary>
        /// Store the current email of the user.
        /// </summary>
        string currentEmail = string.Empty;

        /// <summary>
        /// Provider for Sydenor-specific URLs (e.g., web pages).
        /// </summary>
        private SydenorUrlProvider urlProvider;

        private UnfinishedAccountScreenBase screen;

        protected override void Awake()
        {
            base.Awake();
            urlProvider = IoC.Get<SydenorUrlProvider>();
            screen = GetComponent<UnfinishedAccountScreenBase>();
        }

        /// <summary>
        /// Handles the close button action by dispatching the logout command.
        /// </summary>
        public void Logout()
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new LogoutCommand());
        }

        /// <summary>
        /// Opens the plans url in the browser and logs the user out.
        /// </summary>
        public void GoToWeb()
        {
            // The user is logged out after the browser opens, so returning to the app leads back
            // to sign-in.
            var url = urlProvider.GetPublicUrl(PrePlans.ToPublic());
            OpenUrl(url.ToString());
            Logout();
        }

        public void ShowNoAccount(string email)
        {
            currentEmail = email;
            screen.ShowNoAccount();
        }

        public void GoToSignup()
        {
            // Unlike GoToWeb, this does not log out, so the screen stays open.
            var url = urlProvider.GetPublicUrl(CreateProfile, currentEmail);
            OpenUrl(url.ToString());
        }
    }
}
