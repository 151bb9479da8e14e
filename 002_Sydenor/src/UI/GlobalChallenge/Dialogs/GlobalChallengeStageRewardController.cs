/*
 * Drives the stage-reward screen on the same GameObject. Set stores the address's view model and
 * passes it, with the user's unit system, to the screen. OpenMoreInfoUrl opens the stage's web
 * page, or a QR dialog for it where no external browser may be used.
 */
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.GlobalChallenge.Dialogs
{
    public class GlobalChallengeStageRewardController : OverlayScreenController
    {
        private IUserProfileManager userProfileManager;

        private GlobalChallengeStageViewModel viewModel;

        private GlobalChallengeStageRewardScreen screen;

        protected override void Awake()
        {
            base.Awake();

            _ = IoC.Get<GlobalChallengeManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();

            screen = GetComponent<GlobalChallengeStageRewardScreen>();
        }

        public async void Set(GlobalChallengeStageRewardScreenAddress address)
        {
            if (screen == null || address == null)
            {
                return;
            }

            // Stored before the await, so OpenMoreInfoUrl, which reads WebUrl from it, works once
            // Set has passed its null checks.
            viewModel = address.ViewModel;

            screen.Set(viewModel, (await userProfileManager.GetUserAsync()).UnitSystem);
        }

        public void OpenMoreInfoUrl()
        {
            if (!AppConfig.CanUseExternalBrowser)
            {
                var qrDialog = UIRect.Create<QRDialog>();

                UIController.Instance.AppCommandDispatcher.Dispatch(
                    new Common.Dialog.Command.ShowDialogCommand(qrDialog, () =>
                    {
                        // The data is set in the command's callback rather than before dispatch,
                        // with the URL read at that time.
                        qrDialog.SetData(QRDialogViewModelFactory.CreateGlobalChallengeMoreInfo(viewModel.WebUrl));
                    }));

                return;
            }

            UIUtils.OpenUrl(viewModel.WebUrl);
        }
    }
}
