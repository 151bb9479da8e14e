/*
 * A single button that sends a NetRideResponse kudos during training. Init stores the kudos
 * manager, the settings manager and an optional display override. It then subscribes to
 * CanSendKudosChanged to soft-enable the button and sets the initial visibility. Visibility is
 * recomputed on local settings change messages and on mock init. With a manager, visibility
 * follows KudosAllowed; without one, it follows the KudosEnabled user setting.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Toasts;
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Styles = Sydenor.UI.Common.Styles;

namespace Sydenor.UI.UIToolkit.Training.Kudos
{
    public class KudosSimpleButtonWidget : UitkTemplateScript, ITrainingScreenWidget,
        IHandle<UserSettingsLocalChangedMessage>, ICustomizableMock
    {
        private readonly Button button;

        private IUserSettingsManager userSettingsManager;
        private KudosManager kudosManager;

        /// <summary>
        /// When non-null, this value decides visibility outright and skips the manager and settings
        /// checks.
        /// </summary>
        private bool? forceDisplay;

        /// <summary>
        /// Example: with no override, kudos allowed and HideNetRiders set, the button is hidden.
        /// </summary>
        private bool KudosAllowed => forceDisplay ?? ((kudosManager?.AreKudosAllowed(false) ?? false) && !userSettingsManager.GetLocalSettings().HideNetRiders);

        private bool CanSendKudos => kudosManager?.CanSendKudos ?? false;

        public Action OnClicked { get; set; }

        public KudosSimpleButtonWidget(VisualElement root) : base(root)
        {
            button = root.AssertQ<Button>();
            // Clicks go through the CanSendKudos guard, so a soft-disabled button sends nothing.
            button.Clicked(() => SendKudos(MPCommon.Messages.KudosType.NetRideResponse));
        }

        public void Init(KudosManager manager, IUserSettingsManager userSettingsManager, bool? forceDisplay = null)
        {
            kudosManager = manager;
            this.userSettingsManager = userSettingsManager;
            this.forceDisplay = forceDisplay;

            kudosManager.CanSendKudosChanged += ChangeKudosCanSend;
            UpdateVisibility();
        }

        private void SendKudos(MPCommon.Messages.KudosType type)
        {
            if (!CanSendKudos) return;

            // An Error result shows a silent error toast. Analytics still fire after a failed
            // send, but not when sending was blocked.
            if (kudosManager.SendKudos(type) == SendKudosResult.Error)
                new Toast(I18n.Get("KudosFailedToSend"), Styles.ToastStyle.Error).Show(isSilent: true);

            AnalyticsExtensions.Fire($"TrainingScreen_{type}KudosButton", $"Training_SendKudos_{type}");
        }

        private void UpdateVisibility()
        {
            if (kudosManager != null)
            {
                SetDisplay(KudosAllowed);
                return;
            }

            // Without a manager, such as on mock init before Init, the settings manager is fetched
            // from IoC on first need.
            userSettingsManager ??= IoC.Get<IUserSettingsManager>();
            SetDisplay(userSettingsManager.GetLocalSettings().KudosEnabled);
        }

        /// <summary>
        /// Soft enablement leaves the button visible and only changes its enabled state.
        /// </summary>
        private void ChangeKudosCanSend(bool enabled) => button.SetSoftEnabled(enabled);

        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage a) => UpdateVisibility();

        void ICustomizableMock.MockInit(Backend.Training.Customization.RideScreenVariant variant) => UpdateVisibility();
    }
}
