/*
 * Drives the notification panel. It resolves its services from IoC in Awake, loads pages of
 * notifications into its NotificationDataSource, runs actions and reports seen notifications to
 * the backend. An action first stores its impression, if it has one, then opens a deep link or a
 * URL. The returned bool tells the view whether to show the impression. Seen ids are collected in
 * memory and sent when the component is disabled or destroyed, and they are cleared only after
 * that call succeeds. The NewNotifications, LoadingError and ClearPanelView callbacks let the
 * owning screen react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Notification;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.Notification
{
    public class NotificationController : MonoBehaviourWithLog
    {
        /// <summary>
        /// A set, so marking the same notification seen twice sends its id only once.
        /// </summary>
        private readonly HashSet<string> seenNotifications = new HashSet<string>();
        /// <summary>
        /// Remembered so RetryLastRequest can repeat the last range.
        /// </summary>
        private RequestPagination lastRequestedRange = new RequestPagination();

        private DeepLinkProcessor deepLinkProcessor;

        /// <summary>
        /// Taken once in Awake and passed with every page request, so all pages share the same
        /// timestamp.
        /// </summary>
        private DateTime notificationCenterOpenedAt;
        private INotificationManager notificationManager;
        private IUiAnalyticsManager uiAnalyticsManager;
        private SydenorUrlProvider urlProvider;

        public NotificationDataSource DataSource { get; private set; }
        public Action NewNotifications { get; set; }
        public Action LoadingError { get; set; }
        public Action ClearPanelView { get; set; }

        protected void Awake()
        {
            notificationManager = Caliburn.Micro.IoC.Get<INotificationManager>();
            deepLinkProcessor = Caliburn.Micro.IoC.Get<DeepLinkProcessor>();
            urlProvider = Caliburn.Micro.IoC.Get<SydenorUrlProvider>();
            uiAnalyticsManager = Caliburn.Micro.IoC.Get<IUiAnalyticsManager>();


            DataSource = new NotificationDataSource(this);
            notificationCenterOpenedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Updates the local copy at once. The backend is told later, in bulk, by
        /// UpdateSeenNotifications.
        /// </summary>
        public void SetItemAsSeen(string notificationId)
        {
            seenNotifications.Add(notificationId);
            DataSource.UpdateData(notificationId, n => n.SetAsSeen());
        }

        /// <summary>
        /// On failure, Load raises LoadingError and rethrows, so AddData and NewNotifications are
        /// skipped for that page.
        /// </summary>
        public async void LoadMore(int offset, int limit)
        {
            var notificationTeasers = await Load(offset, limit);
            DataSource.AddData(notificationTeasers);
            NewNotifications?.Invoke();
        }

        public void RetryLastRequest()
        {
            // Repeats the stored offset and limit. Load then stores the same range again.
            LoadMore(lastRequestedRange.Offset, lastRequestedRange.Limit);
        }

        /// <summary>
        /// Starts the action without awaiting it and ignores its result. Analytics uses the path
        /// "action/" plus the id.
        /// </summary>
        public void ProcessTeaserAction(NotificationTeaserView view, string notificationId, NotificationAction action)
        {
            ProcessAction(notificationId, action).AsyncCall();
            uiAnalyticsManager.SendAddressableInteraction(view, "action/" + notificationId);
        }

        public async Task<bool> ProcessNotificationAction(NotificationActionsView view, string notificationId, NotificationAction action)
        {
            // The interaction path is the id, a slash and the impression name, for example
            // "abc/Positive".
            uiAnalyticsManager.SendAddressableInteraction(view, $"{notificationId}/{action.Impression}");
            return await ProcessAction(notificationId, action);
        }

        public async Task<bool> ProcessAction(string notificationId, NotificationAction action)
        {
            // A failed impression request returns false before any URL is opened.
            if (action.Impression != NotificationImpression.None)
            {
                try
                {
                    await notificationManager.SetNotificationImpressionAsync(notificationId, action.Impression);
                    log.Info("Notification impression set succeeded [NotificationID: {NotificationId}, Impression: {Impression}]", notificationId, action.Impression);

                    // The local notification is changed only after the backend accepted the
                    // impression.
                    DataSource.UpdateData(notificationId, n => n.SetImpression(action.Impression));
                }
                catch (Exception e)
                {
                    log.Warn(e, "Failed to set notification impression [NotificationID: {NotificationId}, Impression: {Impression}]", notificationId, action.Impression);
                    return false;
                }
            }

            // An action with no URL counts as success once the impression step passed.
            if (string.IsNullOrEmpty(action.ActionUrl))
            {
                return true;
            }

            try
            {
                if (action.IsDeeplink)
                {
                    // new Uri throws on a malformed URL. The catch below turns that into false.
                    ProcessDeepLink(action.ActionUrl);
                }
                else
                {
                    await OpenUrl(action.ActionUrl, action.Text);
                }
                return true;
            }
            catch (Exception e)
            {
                log.Warn(e, "Failed to process notification action [NotificationID: {NotificationId}, Action: {ActionUrl}]", notificationId, action.ActionUrl);
                return false;
            }
        }

        private void OnDestroy()
        {
            UpdateSeenNotifications();
        }

        private void OnDisable()
        {
            UpdateSeenNotifications();
        }

        private void UpdateSeenNotifications()
        {
            // There is nothing to send, or Awake never ran.
            if (seenNotifications.IsNullOrEmpty() || notificationManager == null)
            {
                return;
            }

            async Task Set()
            {
                await notificationManager.SetNotificationsAsSeenAsync(seenNotifications.ToArray());
            }

            void OnError(Exception ex)
            {
                log.Warn(ex, "Failed to set notifications as seen [Notifications: {NotificationsIds}]", string.Join(", ", seenNotifications));
            }

            void OnSuccess()
            {
                log.Info("Notifications set successfully as seen [Notifications: {NotificationsIds}]", string.Join(", ", seenNotifications));
                // Unity's overloaded equality makes this true once the component is destroyed. In
                // that case the ids are not cleared and the panel callback is not invoked.
                if (this == null)
                {
                    return;
                }

                seenNotifications.Clear();
                ClearPanelView?.Invoke();
            }

            Set().AsyncCall(OnError, OnSuccess);
        }

        private async Task<List<Backend.Notification.Model.Notification>> Load(int offset, int limit)
        {
            // Stored before the request, so a retry after a failure repeats this range.
            lastRequestedRange = new RequestPagination
            {
                Offset = offset,
                Limit = limit,
            };
            try
            {
                return await notificationManager.GetNotificationCenterAsync(notificationCenterOpenedAt, lastRequestedRange);
            }
            catch (Exception e)
            {
                log.Warn(e, "Failed to load notifications!");
                LoadingError?.Invoke();
                throw;
            }
        }

        private void ProcessDeepLink(string actionUrl)
        {
            deepLinkProcessor.ProcessDeepLink(new Uri(actionUrl));
        }

        private async Task OpenUrl(string actionUrl, string title)
        {
            // Without an external browser, a QR dialog shows the plain URL and title instead. No
            // auth is added.
            if (AppConfig.CanUseExternalBrowser == false)
            {
                var dialog = UIRect.Create<QRDialog>();
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () =>
                {
                    dialog.SetData(QRDialogViewModelFactory.CreateFromStringUrl(actionUrl, title));
                }));
                return;
            }

            try
            {
                var url = await urlProvider.EnrichUrlWithAuth(new Uri(actionUrl));
                // Skips opening if the component was destroyed while the URL was being enriched.
                if (this == null)
                {
                    return;
                }
                UIUtils.OpenUrl(url);
            }
            catch
            {
                // If enriching fails, the raw URL is opened instead.
                UIUtils.OpenUrl(actionUrl);
            }
        }
    }
}
