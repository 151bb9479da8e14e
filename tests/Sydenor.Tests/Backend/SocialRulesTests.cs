/*
 * Runs the notification, coins and friend managers over in-memory clients that answer as the BFF
 * does, and watches what they publish. The constructor points IoC at a private EventAggregator and
 * sets a default platform provider, so publishing runs in-process. A Recorder subscribed to that
 * aggregator appends every message to published, and Dispose restores both statics. Tests assert
 * on the fake clients' state, on the managers' return values and on the recorded messages. The
 * pop-up case polls with Eventually because that message is not asserted straight after the
 * publish call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Client.Model.Exceptions;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Coins;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Notification;
using Sydenor.Backend.Notification.Messages;
using Xunit;

namespace Sydenor.Tests.Backend
{
    /// <summary>
    /// The rules the social jobs rest on, in the app's managers over clients that answer as the BFF does: the unseen count and
    /// the server's pop-ups, coins charged or refused, and friend requests that are no longer pending.
    /// </summary>
    public class SocialRulesTests : IDisposable
    {
        private readonly EventAggregator messenger = new EventAggregator();
        private readonly List<object> published = new List<object>();
        /// <summary>
        /// The previous resolver and platform provider are kept here so Dispose can put them back.
        /// xUnit builds a new instance for each test, so every test gets its own swap and restore.
        /// </summary>
        private readonly Func<Type, string, object> getInstance = IoC.GetInstance;
        private readonly IPlatformProvider platform = PlatformProvider.Current;
        private readonly Recorder recorder;

        public SocialRulesTests()
        {
            // The managers publish through IoC's messenger on the UI thread; here both are the test's own.
            IoC.GetInstance = (type, key) => type == typeof(IEventAggregator) ? messenger : null;
            PlatformProvider.Current = new DefaultPlatformProvider();
            recorder = new Recorder(published);
            // Subscribing before any manager exists lets the recorder see every message, including
            // the first count update.
            messenger.Subscribe(recorder);
        }

        public void Dispose()
        {
            IoC.GetInstance = getInstance;
            PlatformProvider.Current = platform;
        }

        [Fact]
        public async Task Unseen_count_follows_seen_marks_and_only_a_created_notification_with_a_pop_up_pops_up()
        {
            var client = new Notifications(
                new NotificationContractData { Id = "request", Type = 3, Status = 0, PopUp = new NotificationPopUpContentContractData { Title = "Friend request" } },
                new NotificationContractData { Id = "ride", Type = 0, Status = 0, NotificationCenter = new NotificationCenterContentContractData { Message = "Carla rides" } },
                new NotificationContractData { Id = "old", Type = 0, Status = 1 });
            var manager = new NotificationManager(client, null);

            await manager.DataInit(CancellationToken.None);
            // Two of the three notifications have Status 0 and "old" has 1, so the unseen count
            // starts at 2.
            Assert.Equal(2, manager.UnseenNotificationsCount);

            await manager.SetNotificationsAsSeenAsync(new[] { "ride" });
            // The manager passes the ids through to the client, which records them and sets the
            // matching status to 1.
            Assert.Equal(new[] { "ride" }, client.Seen);
            Assert.Equal(1, manager.UnseenNotificationsCount);
            // 2 minus the one notification now seen gives 1, and the last published count update
            // must carry that value.
            Assert.Equal(1, published.OfType<UnseenNotificationsCountUpdatedMessage>().Last().UnseenNotificationsCount);

            // Both created messages are published on the test thread. "ride" has no pop-up content
            // and "request" has one, so a single pop-up message holding only "request" is
            // expected.
            messenger.PublishOnCurrentThread(new NotificationCreatedMessage(new EntityUpdateMessageData { Name = "notification-created", ItemId = "ride" }));
            messenger.PublishOnCurrentThread(new NotificationCreatedMessage(new EntityUpdateMessageData { Name = "notification-created", ItemId = "request" }));
            var popUps = await Eventually(() => published.OfType<NewNotificationPopUpsMessage>().ToList());
            // The outer Single also proves that "ride" raised no pop-up message of its own, even
            // after the extra wait in Eventually.
            Assert.Equal("request", Assert.Single(Assert.Single(popUps).Notifications).Id);
        }

        [Fact]
        public async Task A_refused_charge_keeps_the_balance_and_a_paid_one_takes_the_new_balance()
        {
            var wallet = new Wallet(300);
            var coins = new CoinsManager(wallet);
            // RefreshBalanceAsync reads 300 from the wallet and publishes it as the first
            // CoinsUpdatedMessage.
            Assert.Equal(300, await coins.RefreshBalanceAsync());

            // The frame costs 1000 against a balance of 300, so the wallet throws. The manager
            // hands the exception back in the tuple instead of throwing, together with the
            // unchanged balance.
            var (balance, error) = await coins.ChargePartAsync("frame-tt");
            Assert.Equal(300, balance);
            Assert.Equal("INSUFFICIENT_FUNDS", Assert.IsType<BffApiErrorException>(error).Error.Code);

            (balance, error) = await coins.ChargePartAsync("helmet-aero");
            Assert.Null(error);
            // 300 − 200 = 100 is returned, kept for GetBalance and published.
            Assert.Equal(100, balance);
            Assert.Equal(100, coins.GetBalance());
            // Exactly two updates are recorded, so the refused charge published none.
            Assert.Equal(new[] { 300, 100 }, published.OfType<CoinsUpdatedMessage>().Select(m => m.NewAmount));
        }

        [Fact]
        public async Task A_friend_request_that_is_not_pending_gives_no_friend_and_its_decline_fails()
        {
            // This manager is given the aggregator directly rather than resolving it through IoC.
            var friends = new BffFriendManager(new Friends(), null, messenger);

            // Accepting a request that the client reports as not found yields null rather than an
            // exception. Rejecting the same request lets the BffApiErrorException through, and a
            // friend that is not found reads as null.
            Assert.Null(await friends.AcceptFriendRequest("fr-1"));
            await Assert.ThrowsAsync<BffApiErrorException>(() => friends.RejectFriendRequest("fr-1"));
            Assert.Null(await friends.GetFriendAsync("rider-ben"));
        }

        /// <summary>
        /// Calls read every 20 ms, up to 100 times (about two seconds), until the collection is
        /// non-empty. It then waits another 100 ms so that a late extra message would still appear
        /// in the returned list. If nothing arrives it returns the empty result, and the caller's
        /// assertion fails.
        /// </summary>
        private static async Task<T> Eventually<T>(Func<T> read) where T : System.Collections.ICollection
        {
            for (var i = 0; i < 100 && read().Count == 0; i++) await Task.Delay(20);
            await Task.Delay(100);
            return read();
        }

        /// <summary>
        /// Builds the error the fake clients throw: the code serves as both code and message, and
        /// the body is an empty JSON object.
        /// </summary>
        private static BffApiErrorException Refused(HttpStatusCode status, string code) =>
            new BffApiErrorException(code, status, "{}", new BffApiError { Code = code, Message = code });

        private sealed class Recorder : IHandle<object>
        {
            private readonly List<object> messages;

            public Recorder(List<object> messages) => this.messages = messages;

            public void Handle(object message)
            {
                // Messages may be handled off the test thread, so each add is locked on the shared
                // list.
                lock (messages) messages.Add(message);
            }
        }

        // The notification centre as the BFF keeps it: seen marks stick.
        private sealed class Notifications : IBffNotificationsClient
        {
            private readonly List<NotificationContractData> list;

            public Notifications(params NotificationContractData[] list) => this.list = list.ToList();

            public List<string> Seen { get; } = new List<string>();

            /// <summary>
            /// Ignores createdBefore and pages the live list by offset and limit. Every fetch
            /// therefore sees the current statuses, including seen marks set earlier.
            /// </summary>
            public Task<List<NotificationContractData>> GetNotificationCenterAsync(DateTime createdBefore, int offset, int limit, CancellationToken ct = default) =>
                Task.FromResult(list.Skip(offset).Take(limit).ToList());

            public Task SetNotificationsSeenAsync(string[] notificationIds, CancellationToken ct = default)
            {
                Seen.AddRange(notificationIds);
                // Setting Status to 1 is what makes a later fetch treat the notification as seen.
                list.Where(n => notificationIds.Contains(n.Id)).ToList().ForEach(n => n.Status = 1);
                return Task.CompletedTask;
            }

            public Task SetNotificationImpressionAsync(string notificationId, NotificationImpressionContractData impression, CancellationToken ct = default) =>
                Task.CompletedTask;
        }

        // A wallet that sells the helmet for 200 and the frame for 1000.
        private sealed class Wallet : IBffWalletClient
        {
            private static readonly Dictionary<string, int> Prices = new Dictionary<string, int> { ["helmet-aero"] = 200, ["frame-tt"] = 1000 };
            private int amount;

            public Wallet(int amount) => this.amount = amount;

            public Task<WalletBalanceContractData> GetBalanceAsync(CancellationToken ct = default) =>
                Task.FromResult(new WalletBalanceContractData { Amount = amount });

            public Task<WalletBalanceContractData> ChargeAsync(string resourceId, string resourceType, CancellationToken ct = default)
            {
                // A price equal to the balance is allowed. An id missing from Prices makes the
                // indexer throw KeyNotFoundException instead of a refusal.
                if (Prices[resourceId] > amount) throw Refused(HttpStatusCode.BadRequest, "INSUFFICIENT_FUNDS");
                amount -= Prices[resourceId];
                // The new balance is returned through GetBalanceAsync, in the same shape a balance
                // read gives.
                return GetBalanceAsync(ct);
            }
        }

        // No pending request and no friends: every request answer is refused.
        private sealed class Friends : IBffFriendsClient
        {
            public Task SendFriendRequestAsync(string toFirebaseUid, CancellationToken ct = default) => throw Refused(HttpStatusCode.BadRequest, "INVALID_FRIEND_REQUEST");
            public Task<FriendContractData> AcceptFriendRequestAsync(string requestId, CancellationToken ct = default) => throw Refused(HttpStatusCode.NotFound, "FRIEND_REQUEST_NOT_FOUND");
            public Task RejectFriendRequestAsync(string requestId, CancellationToken ct = default) => throw Refused(HttpStatusCode.NotFound, "FRIEND_REQUEST_NOT_FOUND");
            public Task<FriendContractData> GetFriendAsync(string friendUid, CancellationToken ct = default) => throw Refused(HttpStatusCode.NotFound, "NOT_FOUND");
            /// <summary>
            /// The count and the list answer empty instead of refusing, so only request answers and
            /// friend lookups fail.
            /// </summary>
            public Task<FriendsCountContractData> GetFriendsCountAsync(CancellationToken ct = default) => Task.FromResult(new FriendsCountContractData());
            public Task<List<FriendContractData>> GetFriendsAsync(int offset, int limit, CancellationToken ct = default) => Task.FromResult(new List<FriendContractData>());
        }
    }
}
