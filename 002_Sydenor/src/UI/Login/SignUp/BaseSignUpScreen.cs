/*
 * Shared base for the sign-up and login screens. It resolves AppVersionManager in Awake, adds the
 * background and a 238 by 34 logo in Initialize, and in Start shows the update dialog when an
 * update is required. DoLoginWith runs a login task only when no update is required and no other
 * login is running, and it shows WaitingScreen while the task runs. Subclasses override
 * UpdateNavigation, which runs again after the update dialog is shown or hidden so focus can be
 * rebuilt.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Screens;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    /// <summary>
    /// Represents a base screen for the signup and login process.
    /// </summary>
    public class BaseSignUpScreen : BaseScreen
    {
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";

        /// <summary>
        /// Not assigned in this class; ShowWaitingScreen and HideWaitingScreen expect a subclass to
        /// set it first.
        /// </summary>
        protected Common.UIWaitingIndicatorView WaitingScreen;

        /// <summary>
        /// Set while a DoLoginWith task is awaited, so further calls return without starting
        /// another login.
        /// </summary>
        private bool loginInProgress;

        private AppVersionManager updater;
        private Design3Dialog updateRequiredDialog;

        protected UIRawImage logoImage;

        protected override void Awake()
        {
            base.Awake();
            // Resolved in Awake so that Start and DoLoginWith can read IsRequiredUpdate.
            updater = IoC.Get<AppVersionManager>();
        }

        protected override void Start()
        {
            base.Start();

            if (updater.IsRequiredUpdate)
            {
                ShowUpdateRequired();
            }

            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            CreateBackgroundImage();

            logoImage = UIRect.Create<UIRawImage>(transform);
            logoImage.Texture = UnityEngine.Resources.Load<Texture2D>(SydenorLogoPath);
            logoImage.Size = new Vector2(238, 34);
        }

        /// <summary>
        /// Shows the waiting screen, indicating that a loading or waiting process is in progress.
        /// </summary>
        public void ShowWaitingScreen()
        {
            WaitingScreen.Show();
        }

        /// <summary>
        /// Hides the waiting screen, indicating that a loading or waiting process has finished.
        /// </summary>
        public void HideWaitingScreen()
        {
            WaitingScreen.Hide();
        }

        protected virtual void ShowUpdateRequired()
        {
            // The dialog is built at most once per screen; any later call returns here.
            if (updateRequiredDialog != null)
            {
                return;
            }

            updateRequiredDialog = UIRect.Create<Design3Dialog>(null);
            updateRequiredDialog.name = "updateRequiredDialog";

            // tvOS and the editor get only a confirm button. Other platforms get Later plus an
            // Update button that opens the update screen or the store through the parent
            // UIController.
            if (Platform.IsTvOs || Platform.IsEditor)
            {
                updateRequiredDialog.SetTitle(I18n.Get("ForceUpdateRequiredDialogTitleTVOS"));
                updateRequiredDialog.AddCancelButton(I18n.Get("ForceUpdateRequiredDialogConfirmButton"), HideUpdateRequiredDialog);
            }
            else
            {
                updateRequiredDialog.SetTitle(I18n.Get("ForceUpdateRequiredDialogTitle"));
                updateRequiredDialog.AddCancelButton(I18n.General.Get("laterButton"), HideUpdateRequiredDialog);
                updateRequiredDialog.AddButton(I18n.General.Get("updateButton"), DialogActionStyle.Default, () =>
                {
                    HideUpdateRequiredDialog();
                    GetComponentInParent<UIController>().OpenUpdateScreenOrStore();
                });
            }

            updateRequiredDialog.ShowDialog();
            // Lets subclasses rebuild their focus links now that the dialog is on screen.
            UpdateNavigation();
        }

        protected virtual void HideUpdateRequiredDialog()
        {
            if (updateRequiredDialog != null)
            {
                updateRequiredDialog.HideDialog();
            }

            UpdateNavigation();
        }

        /// <summary>
        /// Updates the navigation of the screen.
        /// Override this method to implement side-specific navigation logic.
        /// </summary>
        protected virtual void UpdateNavigation()
        {
        }

        /// <summary>
        /// Executes the login action asynchronously.
        /// </summary>
        /// <param name="loginAction">The login action to be executed.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        protected async Task DoLoginWith(Func<Task> loginAction)
        {
            // Checked before the in-progress flag, so a required update blocks every login attempt
            // and reopens the dialog.
            if (updater.IsRequiredUpdate)
            {
                ShowUpdateRequired();
                return;
            }

            if (loginInProgress)
            {
                return;
            }

            loginInProgress = true;
            ShowWaitingScreen();

            try
            {
                await loginAction();
            }
            finally
            {
                // The finally block also runs on failure, so the waiting screen is hidden and the
                // flag cleared before the exception reaches the caller. On a destroyed screen,
                // both are left untouched.
                if (!IsDestroyed())
                {
                    HideWaitingScreen();
                    loginInProgress = false;
                }
            }
        }
    }
}
