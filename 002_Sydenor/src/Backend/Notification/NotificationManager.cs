/*
 * Reads pages of notifications from the BFF client and maps each contract to the Notification
 * model, with centre and pop-up content. The newest page is read at data init and again each time
 * a created-notification event arrives. Each read recounts the unseen notifications and sends
 * UnseenNotificationsCountUpdatedMessage when the count changes. Marking notifications as seen
 * calls the server first and then lowers the local count without reading it again. All messages go
 * through the IoC event aggregator, and nothing is published or received if no aggregator is
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Notification.Messages;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Notification.Model.Customizations;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Sys.AppSession;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.Notification
{
    /// <summary>
    /// The notification centre's pages, seen marks and impressions over the BFF. The unseen count is read with the
    /// user's data and when the server reports a created notification, whose pop-up, if it has one, is handed to the
    /// pop-up controller as NewNotificationPopUpsMessage.
    /// </summary>
    public class NotificationManager : INotificationManager, IUserDataLoader, IHandle<NotificationCreatedMessage>
    {
        /// <summary>
        /// A created notification is found only if it is among these 20 newest, so an older one
        /// never gets a pop-up.
        /// </summary>
        private const int FirstPageSize = 20;

        private readonly IBffNotificationsClient client;
        private readonly IAppSessionManager appSessionManager;

        public int UnseenNotificationsCount { get; private set; }

        public NotificationManager(IBffNotificationsClient client, IAppSessionManager appSessionManager)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.appSessionManager = appSessionManager;
            // Subscribes so that NotificationCreatedMessage reaches the handler below; if no
            // aggregator resolves, created notifications are ignored.
            IoC.Get<IEventAggregator>()?.Subscribe(this);
        }

        /// <summary>
        /// Reports that this loader need not be awaited; DataInit ignores its token and just reads
        /// the first page.
        /// </summary>
        public bool WaitForDataInit => false;

        public Task DataInit(CancellationToken ct) => LoadFirstPageAsync();

        /// <summary>
        /// Starts the reload without awaiting it, so the message handler returns at once.
        /// </summary>
        void IHandle<NotificationCreatedMessage>.Handle(NotificationCreatedMessage message) => ShowCreatedAsync(message.NotificationId).AsyncCall();

        private async Task ShowCreatedAsync(string notificationId)
        {
            // Re-reads the whole first page instead of one item, which also refreshes the unseen
            // count; a null page or an id not on it yields no pop-up.
            var created = (await LoadFirstPageAsync())?.FirstOrDefault(n => n.Id == notificationId);
            // Only notifications with pop-up content are forwarded, each in its own single-item
            // message.
            if (created?.Content.PopUp != null)
                IoC.Get<IEventAggregator>()?.PublishOnUIThread(new NewNotificationPopUpsMessage(new List<Model.Notification> { created }));
        }

        /// <summary>
        /// Reads the newest page and sets the unseen count from it.
        /// </summary>
        private async Task<List<Model.Notification>?> LoadFirstPageAsync()
        {
            // Using the current time as createdBefore with offset 0 asks for the newest
            // notifications.
            var page = await GetNotificationCenterAsync(DateTime.UtcNow, new RequestPagination { Offset = 0, Limit = FirstPageSize });
            // A failed or empty read counts as zero unseen.
            var unseen = page?.Count(n => n.Status == NotificationStatus.Unseen) ?? 0;
            // Publishes only on a change: an unseen count of 3 read again as 3 sends nothing.
            if (unseen != UnseenNotificationsCount)
            {
                UnseenNotificationsCount = unseen;
                IoC.Get<IEventAggregator>()?.PublishOnUIThread(new UnseenNotificationsCountUpdatedMessage(UnseenNotificationsCount));
            }

            return page;
        }

        public async Task<List<Model.Notification>?> GetNotificationCenterAsync(DateTime createdBefore, RequestPagination pagination, CancellationToken ct = default)
        {
            // A null response from the client becomes a null list, not an empty one.
            var data = await client.GetNotificationCenterAsync(createdBefore, pagination.Offset, pagination.Limit, ct);
            return data?.Select(ToModel).ToList();
        }

        public async Task SetNotificationsAsSeenAsync(string[] notificationIds, CancellationToken ct = default)
        {
            // The server is called first, so if it throws, the local count stays unchanged.
            await client.SetNotificationsSeenAsync(notificationIds, ct);
            // Counts every given id as having been unseen and clamps at zero: 2 unseen and 5 ids
            // gives 0. notificationIds must not be null.
            UnseenNotificationsCount = Math.Max(0, UnseenNotificationsCount - notificationIds.Length);
            // Unlike LoadFirstPageAsync, this publishes even when the count did not change.
            IoC.Get<IEventAggregator>()?.PublishOnUIThread(new UnseenNotificationsCountUpdatedMessage(UnseenNotificationsCount));
        }

        public Task SetNotificationImpressionAsync(string notificationId, NotificationImpression impression, CancellationToken ct = default) =>
            client.SetNotificationImpressionAsync(notificationId, (NotificationImpressionContractData)(int)impression, ct);

        private static Model.Notification ToModel(NotificationContractData d)
        {
            // Type and Status are cast by number from the contract enums.
            var n = new Model.Notification { Id = d.Id, Type = (NotificationType)d.Type, Status = (NotificationStatus)d.Status };
            n.SetImpression((NotificationImpression)(int)d.UserImpression);
            var c = d.NotificationCenter;
            // Without a centre section in the contract, the model's centre content is left unset.
            if (c != null)
                n.Content.NotificationCenter = new NotificationCenterContent
                {
                    Message = c.Message, ImageUrl = c.ImageUrl, SubImageUrl = c.SubImageUrl, Actions = ToActions(c.Actions),
                    Teaser = c.Teaser == null ? null : new NotificationTeaser { Title = c.Teaser.Title, ImageUrl = c.Teaser.ImageUrl, Actions = ToActions(c.Teaser.Actions) },
                    CustomPayload = c.UserStats == null ? null : new NotificationUserStatsTeaserPayload
                    {
                        Distance = c.UserStats.Distance, Elevation = c.UserStats.Elevation, Duration = c.UserStats.Duration,
                        CompanionAppPromoText = c.UserStats.CompanionAppPromoText, CompanionAppButtonText = c.UserStats.CompanionAppButtonText,
                        CompanionAppPromoUrl = c.UserStats.CompanionAppPromoUrl,
                    },
                };
            var p = d.PopUp;
            if (p != null)
                n.Content.PopUp = new NotificationPopUpContent
                {
                    Title = p.Title, SubTitle = p.SubTitle, ImageUrl = p.ImageUrl, Actions = ToActions(p.Actions),
                    CustomPayload = p.EntityCompleted == null ? null : new NotificationEntityCompletedPopUpPayload
                    {
                        Coins = p.EntityCompleted.Coins, Experience = p.EntityCompleted.Experience,
                        PartIds = p.EntityCompleted.PartIds ?? new List<string>(), PresetIds = p.EntityCompleted.PresetIds ?? new List<string>(),
                    },
                };
            return n;
        }

        private static List<NotificationAction> ToActions(List<NotificationActionContractData> actions) =>
            actions?.Select(a => new NotificationAction(a)).ToList();
    }
}
