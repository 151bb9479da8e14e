/*
 * Turns notification messages and trial-challenge completions received from the event aggregator
 * into pop-up view models and holds them in a first-in, first-out queue. The UI takes them one at
 * a time through GetNextPopUp. Notification pop-ups are built from the notification's pop-up
 * content: entity-completed ones get coin, experience and part rewards resolved through the avatar
 * part and preset lookups, and up to two actions become buttons. Each button runs ProcessAction,
 * which first reports the action's impression and then follows its URL as a deep link, in a
 * browser or as a QR dialog. Once disposed, the handlers drop messages and GetNextPopUp returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Notification.Messages;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Notification.Model.Customizations;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.Backend.Settings;
using Sydenor.UI;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrialChallenge.Model;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Notification.PopUp
{
    public class NotificationPopUpController : EventAggregatorSubscriber, INotificationPopUpController, Caliburn.Micro.IHandle<NewNotificationPopUpsMessage>, Caliburn.Micro.IHandle<TrialChallengeCompletedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAvatarPartsManager avatarPartsManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly DeepLinkProcessor deepLinkProcessor;
        private readonly SydenorUrlProvider urlProvider;

        private readonly INotificationManager notificationManager;

        /// <summary>
        /// Pending pop-ups in arrival order. Both Handle methods add to it and GetNextPopUp removes
        /// from it.
        /// </summary>
        private readonly Queue<PopUpViewModel> popUpQueue = new();

        public NotificationPopUpController(INotificationManager notificationManager, IAvatarPartsManager avatarPartsManager, IAssetInstanceManager assetInstanceManager, DeepLinkProcessor deepLinkProcessor, SydenorUrlProvider urlProvider)
        {
            this.avatarPartsManager = avatarPartsManager ?? throw new ArgumentNullException(nameof(avatarPartsManager));
            this.assetInstanceManager = assetInstanceManager ?? throw new ArgumentNullException(nameof(assetInstanceManager));
            this.deepLinkProcessor = deepLinkProcessor ?? throw new ArgumentNullException(nameof(deepLinkProcessor));
            this.notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            this.urlProvider = urlProvider ?? throw new ArgumentNullException(nameof(urlProvider));
        }

        public PopUpViewModel GetNextPopUp()
        {
            // Null means either that the queue is empty or that the controller is disposed. Items
            // still queued at disposal are never handed out.
            if (Disposed == false && popUpQueue.TryDequeue(out var item) == true)
            {
                return item;
            }

            return null;
        }

        void Caliburn.Micro.IHandle<NewNotificationPopUpsMessage>.Handle(NewNotificationPopUpsMessage message)
        {
            // A null or empty notification list adds nothing.
            if (Disposed || (message.Notifications.IsNullOrEmpty() == true))
            {
                return;
            }

            message.Notifications.ForEach(ntf =>
            {
                // Skips a notification whose id is already waiting in the queue, so the same
                // notification delivered twice before it is shown yields one pop-up. After it is
                // dequeued, a later delivery can queue it again.
                if (popUpQueue.All(item => item.NotificationId != ntf.Id) == true)
                {
                    popUpQueue.Enqueue(CreateViewModel(ntf));
                }
            });
        }

        void Caliburn.Micro.IHandle<TrialChallengeCompletedMessage>.Handle(TrialChallengeCompletedMessage message)
        {
            if (Disposed)
            {
                return;
            }

            PopUpViewModel model = CreateTrialChallengeCompletedViewModel(message);

            // Trial-challenge pop-ups are not deduplicated, so each message queues another one.
            popUpQueue.Enqueue(model);
        }

        /// <summary>
        /// Builds the pop-up from the notification's pop-up content. Rewards and buttons are
        /// attached only when the content provides them, so a plain notification yields a model
        /// with null coins and experience, an empty part list and no buttons.
        /// </summary>
        private PopUpViewModel CreateViewModel(Model.Notification notification)
        {
            PopUpContent popUp = notification.Content.PopUp;
            var model = new PopUpViewModel(popUp.Title, popUp.SubTitle, popUp.ImageUrl, notification.Id, notification.Type);

            // Rewards need both the EntityCompleted type and a payload of the matching class. If
            // either is missing, the reward fields stay unset.
            if (notification.Type == NotificationType.EntityCompleted &&
                popUp.CustomPayload is NotificationEntityCompletedPopUpPayload entityCompletedPayload)
            {
                var parts = new List<PartDetailData>();

                foreach (var partId in entityCompletedPayload.PartIds)
                {
                    // An empty part id adds a null entry to the list rather than being skipped.
                    parts.Add(GetPartDetailData(partId));
                }

                foreach (var presetId in entityCompletedPayload.PresetIds)
                {
                    // A preset contributes all of its parts. A preset id the asset manager does
                    // not return adds nothing.
                    parts.AddRange(GetPresetPartDetailData(presetId));
                }

                model.SetRewards(entityCompletedPayload.Coins, entityCompletedPayload.Experience, parts);
            }

            // Only the first two actions become buttons; any further actions are ignored. Web-link
            // actions get the new-window icon.
            if (popUp.Actions.IsNullOrEmpty() == false)
            {
                NotificationAction primaryAction = popUp.Actions.First();
                // The lambda captures the notification id and this action, so clicking the button
                // later runs ProcessAction with exactly these values.
                model.SetPrimaryButton(new PopUpButtonViewModel(() => ProcessAction(notification.Id, primaryAction), primaryAction.Text, primaryAction.IsWebLink ? "Images/Design3/Notification/icon-new-window" : null, primaryAction.Impression));

                if (popUp.Actions.Count > 1)
                {
                    NotificationAction secondaryAction = popUp.Actions.ElementAt(1);
                    model.SetSecondaryButton(new PopUpButtonViewModel(() => ProcessAction(notification.Id, secondaryAction), secondaryAction.Text, secondaryAction.IsWebLink ? "Images/Design3/Notification/icon-new-window" : null, secondaryAction.Impression));
                }
            }

            return model;
        }

        /// <summary>
        /// Builds a fixed pop-up from localized texts and bundled image paths; nothing from the
        /// message is read. Because these paths are not absolute URIs, the constructor stores them
        /// as BadgeIconPath and PartIconPath. The model has no notification id.
        /// </summary>
        private static PopUpViewModel CreateTrialChallengeCompletedViewModel(TrialChallengeCompletedMessage a)
        {
            return new PopUpViewModel(
                title: I18n.Get("CompletionScreenCompletedLabel"),
                subtitle: I18n.Get("welcomeChallengeTitle"),
                badgeIconIconUrlOrPath: "Images/Design3/TrialChallenge/welcome-challenge-badge",
                partTitle: I18n.Get("JerseyHelloWorld"),
                partIconUrlOrPath: "Images/Design3/TrialChallenge/welcome-challenge-jersey",
                partCategory: "jersey");
        }

        private PartDetailData GetPartDetailData(string id)
        {
            return (string.IsNullOrEmpty(id) == false) ? avatarPartsManager.GetPart(id) : null;
        }

        private List<PartDetailData> GetPresetPartDetailData(string id)
        {
            AvatarPresetData presetData = assetInstanceManager.GetPresetData(id);
            // When the preset is not found, the null-conditional yields null and the ?? below
            // turns it into an empty list.
            var partDetailDatas = presetData?.Parts.Select(p => GetPartDetailData(p.Id)).ToList();

            return partDetailDatas ?? new List<PartDetailData>();
        }

        /// <summary>
        /// Returns true when the impression, if any, was recorded and the URL was handled or is
        /// absent. If recording the impression throws, it returns false and the URL is not
        /// followed. If following the URL throws, it also returns false. For deep links the result
        /// is whatever the deep-link processor returns.
        /// </summary>
        private async Task<bool> ProcessAction(string notificationId, NotificationAction action)
        {
            if (action.Impression != NotificationImpression.None)
            {
                try
                {
                    await notificationManager.SetNotificationImpressionAsync(notificationId, action.Impression);
                    Log.Info("Pop up impression set succeeded [NotificationID: {NotificationId}, Impression: {Impression}]", notificationId, action.Impression);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Failed to set pop up impression [NotificationID: {NotificationId}, Impression: {Impression}]", notificationId, action.Impression);
                    return false;
                }
            }

            // Without a URL, the action only records the impression and counts as succeeded.
            if (string.IsNullOrEmpty(action.ActionUrl))
            {
                return true;
            }

            try
            {
                if (action.IsDeeplink == true)
                {
                    // new Uri throws for a string that is not a valid absolute URI. The catch
                    // below then logs the error and the method returns false.
                    return ProcessDeepLink(action.ActionUrl);
                }
                
                await OpenUrl(action.ActionUrl, action.Text);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to process pop up action [NotificationID: {NotificationId}, Action: {ActionUrl}]", notificationId, action.ActionUrl);
            }

            return false;
        }

        private bool ProcessDeepLink(string actionUrl)
        {
            return deepLinkProcessor.ProcessDeepLink(new Uri(actionUrl));
        }

        /// <summary>
        /// When the external browser is disabled, shows a QR dialog for the URL; its data is set in
        /// the callback passed with ShowDialogCommand. Otherwise it adds authentication to the URL
        /// before opening it.
        /// </summary>
        private async Task OpenUrl(string actionUrl,string title)
        {
            if (AppConfig.CanUseExternalBrowser == false)
            {
                var dialog = UIRect.Create<QRDialog>();
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () =>
                {
                    dialog.SetData(QRDialogViewModelFactory.CreateFromStringUrl(actionUrl, title));
                }));
            }
            else
            {
                try
                {
                    var updatedUrl = await this.urlProvider.EnrichUrlWithAuth(new Uri(actionUrl));
                    UIUtils.OpenUrl(updatedUrl);
                }
                catch
                {
                    // If parsing or enriching the URL fails, the original URL is opened unchanged.
                    UIUtils.OpenUrl(actionUrl);
                }
            }
        }
    }
}
