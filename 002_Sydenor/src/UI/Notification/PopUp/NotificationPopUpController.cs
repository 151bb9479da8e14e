/*
 * Collects pop-ups from event-aggregator messages and hands them out one at a time.
 * New-notification messages become view models with reward details and up to two buttons. A
 * completed trial challenge adds a fixed pop-up built from translated text and bundled images.
 * Callers poll GetNextPopUp, which dequeues in arrival order. A button's action first records its
 * impression with the notification manager. It then follows the action URL as a deep link, an
 * authenticated external URL, or a QR dialog when no external browser is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Notification;
using Sydenor.Backend.Notification.Messages;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Notification.Model.Customizations;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils;
using static Sydenor.Backend.Notification.Model.NotificationType;
using UIUtils = Sydenor.UI.Common.UIUtils;

namespace Sydenor.UI.Notification.PopUp
{
    public class NotificationPopUpController : EventAggregatorSubscriber,
        INotificationPopUpController,
        IHandle<NewNotificationPopUpsMessage>,
        IHandle<TrialChallengeCompletedMessage>
    {
        private const string IconNewWindowPath = "Images/Design3/Notification/icon-new-window";

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Shared by both message handlers and GetNextPopUp. Entries leave it only through
        /// GetNextPopUp.
        /// </summary>
        private readonly Queue<PopUpViewModel> popUpQueue = new Queue<PopUpViewModel>();

        private readonly IAvatarPartsManager avatarPartsManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly DeepLinkProcessor deepLinkProcessor;
        private readonly SydenorUrlProvider urlProvider;
        private readonly INotificationManager notificationManager;

        public NotificationPopUpController(
            INotificationManager notificationManager,
            IAvatarPartsManager avatarPartsManager,
            IAssetInstanceManager assetInstanceManager,
            DeepLinkProcessor deepLinkProcessor,
            SydenorUrlProvider urlProvider)
        {
            // Every dependency is required, and a null one throws when the controller is built.
            this.avatarPartsManager = avatarPartsManager ?? throw new ArgumentNullException(nameof(avatarPartsManager));
            this.assetInstanceManager = assetInstanceManager ?? throw new ArgumentNullException(nameof(assetInstanceManager));
            this.deepLinkProcessor = deepLinkProcessor ?? throw new ArgumentNullException(nameof(deepLinkProcessor));
            this.notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            this.urlProvider = urlProvider ?? throw new ArgumentNullException(nameof(urlProvider));
        }

        #region INotificationPopUpController impl

        public PopUpViewModel GetNextPopUp()
        {
            // Returns null once disposed or when nothing is queued, so callers can poll until they
            // get null.
            if (!Disposed && popUpQueue.TryDequeue(out PopUpViewModel popUp))
            {
                return popUp;
            }

            return null;
        }

        void IHandle<NewNotificationPopUpsMessage>.Handle(NewNotificationPopUpsMessage message)
        {
            if (Disposed || message.Notifications.IsNullOrEmpty())
            {
                return;
            }

            message.Notifications.ForEach(ntf =>
            {
                // A notification is skipped only while one with the same id is still waiting in
                // the queue. Once that one is dequeued, the same id can be queued again.
                if (popUpQueue.All(item => item.NotificationId != ntf.Id))
                {
                    popUpQueue.Enqueue(CreateViewModel(ntf));
                }
            });
        }

        void IHandle<TrialChallengeCompletedMessage>.Handle(TrialChallengeCompletedMessage message)
        {
            if (Disposed)
            {
                return;
            }

            // Trial-challenge pop-ups bypass the id check, so each message adds one pop-up.
            var popUpViewModel = CreateTrialChallengeCompletedViewModel(message);
            popUpQueue.Enqueue(popUpViewModel);
        }

        #endregion

        #region Creation

        private PopUpViewModel CreateViewModel(Backend.Notification.Model.Notification notification)
        {
            var popUpContent = notification.Content.PopUp;
            var popUpViewModel = new PopUpViewModel(popUpContent.Title, popUpContent.SubTitle, popUpContent.ImageUrl, notification.Id, notification.Type);
            // Rewards are attached only for entity-completed notifications whose payload has the
            // matching type. Each part id adds one entry, and each preset adds one entry per part
            // it contains.
            if (notification.Type == EntityCompleted && popUpContent.CustomPayload is NotificationEntityCompletedPopUpPayload data)
            {
                var itemData = new List<PartDetailData>();
                foreach (var partId in data.PartIds)
                {
                    itemData.Add(GetPartDetailData(partId));
                }
                foreach (var presetId in data.PresetIds)
                {
                    itemData.AddRange(GetPresetPartDetailData(presetId));
                }
                popUpViewModel.SetRewards(data.Coins, data.Experience, itemData);
            }

            if (popUpContent.Actions.IsNullOrEmpty())
            {
                return popUpViewModel;
            }

            // Only the first two actions become buttons: the first is primary, the second
            // secondary, and any further actions are not shown. Web-link actions get the
            // new-window icon.
            var primaryAction = popUpContent.Actions.First();
            popUpViewModel.SetPrimaryButton(
                new PopUpButtonViewModel(
                    () => ProcessAction(notification.Id, primaryAction),
                    primaryAction.Text,
                    primaryAction.IsWebLink ? IconNewWindowPath : null,
                    impression: primaryAction.Impression
                )
            );

            if (popUpContent.Actions.Count <= 1)
            {
                return popUpViewModel;
            }

            var secondaryAction = popUpContent.Actions.ElementAt(1);
            popUpViewModel.SetSecondaryButton(
                new PopUpButtonViewModel(
                    () => ProcessAction(notification.Id, secondaryAction),
                    secondaryAction.Text,
                    secondaryAction.IsWebLink ? IconNewWindowPath : null,
                    impression: secondaryAction.Impression
                )
            );

            return popUpViewModel;
        }

        private static PopUpViewModel CreateTrialChallengeCompletedViewModel(TrialChallengeCompletedMessage message)
        {
            return new PopUpViewModel(
                I18n.Get("CompletionScreenCompletedLabel"),
                I18n.Get("welcomeChallengeTitle"),
                "Images/Design3/TrialChallenge/welcome-challenge-badge",
                I18n.Get("JerseyHelloWorld"),
                "Images/Design3/TrialChallenge/welcome-challenge-jersey",
                "jersey");
        }

        #endregion

        #region Data retrieval

        private PartDetailData GetPartDetailData(string id)
        {
            // Empty ids give null, and GetPart's result is passed through as is, so the reward
            // list can hold null entries.
            return string.IsNullOrEmpty(id) ? null : avatarPartsManager.GetPart(id);
        }

        private List<PartDetailData> GetPresetPartDetailData(string id)
        {
            // When GetPresetData returns null, the result is an empty list, so AddRange in
            // CreateViewModel never receives null.
            return assetInstanceManager.GetPresetData(id)?.Parts.Select(p => GetPartDetailData(p.Id)).ToList() ?? new List<PartDetailData>();
        }

        #endregion

        #region Button click action

        /// <summary>
        /// Returns true when any impression was stored and any URL was handled. If the impression
        /// call fails, it returns false before the URL is touched. An empty URL ends with true once
        /// the impression step is done.
        /// </summary>
        private async Task<bool> ProcessAction(string notificationId, NotificationAction action)
        {
            if (action.Impression != NotificationImpression.None)
            {
                try
                {
                    await notificationManager.SetNotificationImpressionAsync(notificationId, action.Impression);
                    Log.Info("Pop up impression set succeeded [NotificationID: {NotificationId}, Impression: {Impression}]",
                        notificationId, action.Impression);
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Failed to set pop up impression [NotificationID: {NotificationId}, Impression: {Impression}]", notificationId, action.Impression);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(action.ActionUrl))
            {
                return true;
            }

            try
            {
                if (action.IsDeeplink)
                {
                    // The deep-link result comes straight from the processor. A URL the Uri
                    // constructor cannot parse throws, and the catch below logs it as a failure.
                    return ProcessDeepLink(action.ActionUrl);
                }

                await OpenUrl(action.ActionUrl, action.Text);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to process pop up action [NotificationID: {NotificationId}, Action: {ActionUrl}]",
                    notificationId, action.ActionUrl);
                return false;
            }
        }

        private bool ProcessDeepLink(string actionUrl)
        {
            var uri = new Uri(actionUrl);
            return deepLinkProcessor.ProcessDeepLink(uri);
        }

        private async Task OpenUrl(string actionUrl, string title)
        {
            // Without an external browser, the URL is shown in a QR dialog, whose data is set
            // through the callback of the dispatched show command.
            if (!AppConfig.CanUseExternalBrowser)
            {
                var dialog = UIRect.Create<QRDialog>(null);
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog,
                    () => dialog.SetData(QRDialogViewModelFactory.CreateFromStringUrl(actionUrl, title))));
                return;
            }

            try
            {
                // Auth data is added to the URL first. If that throws, the plain URL opens
                // instead, so the user still reaches the page.
                UIUtils.OpenUrl(await urlProvider.EnrichUrlWithAuth(new Uri(actionUrl)));
            }
            catch
            {
                UIUtils.OpenUrl(actionUrl);
            }
        }

        #endregion
    }
}
