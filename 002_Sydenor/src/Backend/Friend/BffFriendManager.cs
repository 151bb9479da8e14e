/*
 * Wraps the friends client to send, accept and reject friend requests and to load friends one at a
 * time, by page, or as the whole list. A cached online/offline count is guarded by
 * friendsCountLock. GetAllFriendsAsync or a call to the client when the cache is an hour old
 * overwrites it, and GetFriendsCountsAsync hands out a copy. Online and offline status messages
 * age the cache's timestamp so the next count read goes back to the client. Every status message
 * is also republished on the UI thread. Some failures are logged and turned into null or empty
 * results, and others are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.FriendStatusUpdated;
using Sydenor.Backend.Settings;
using Sydenor.Backend.UserStatus.Model;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Friend
{
	public class BffFriendManager : EventAggregatorSubscriber, IFriendManager, IHandle<FriendStatusUpdatedMessage>
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();
		private static readonly TimeSpan LoadingTimeout = TimeSpan.FromSeconds(10);
		
		/// <summary>
		///     When online friends stream sends online / offline updates and we quickly reach 1 hour, this invalidation refresh is
		///     executed in order to ensure, correct counter value.
		/// </summary>
		private static readonly TimeSpan RefreshCountsInterval = TimeSpan.FromHours(1);

		private readonly IBffFriendsClient client;
		private readonly ICancellationSourceProvider cancellationSourceProvider;
		/// <summary>
		/// Debug logs need both the friends debug switch in the app config and the logger's debug
		/// level.
		/// </summary>
		private static bool DebugLog => AppConfig.DebugLog.DebugFriends && Log.IsDebugEnabled;

		public BffFriendManager(IBffFriendsClient client, ICancellationSourceProvider cancellationSourceProvider, IEventAggregator messenger) : base(messenger)
		{
			this.client = client;
			this.cancellationSourceProvider = cancellationSourceProvider;
		}

		#region Friend requests

		public Task SendFriendRequestAsync(string toFirebaseUid, CancellationToken ct = default)
		{
			try
			{
				// Only an exception thrown while the client call starts is caught and logged here.
				// A failure inside the returned task reaches the awaiting caller without this log
				// entry.
				return client.SendFriendRequestAsync(toFirebaseUid, ct);
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to send friend request [ToFirebaseUid: {ToFirebaseUid}, Error: {ErrorMessage}]", toFirebaseUid, e.Message);
				throw;
			}
		}

		public async Task<FriendData> AcceptFriendRequest(string requestId, CancellationToken ct = default)
		{
			try
			{
				var response = await client.AcceptFriendRequestAsync(requestId, ct)
					.ConfigureAwait(false);

				if (DebugLog)
				{
					Log.Debug("Friend request accepted [RequestId: {RequestId}, Result: {Result}]", requestId, response != null);
				}

				return new FriendData(response);
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to accept friend request [RequestId: {RequestId}, Error: {ErrorMessage}]", requestId, e.Message);
				// Callers get null rather than an exception when accepting fails.
				return null;
			}
		}

		public async Task RejectFriendRequest(string requestId, CancellationToken ct = default)
		{
			try
			{
				await client.RejectFriendRequestAsync(requestId, ct)
					.ConfigureAwait(false);

				if (DebugLog)
				{
					Log.Debug("Friend request rejected [RequestId: {RequestId}]", requestId);
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to reject friend request [RequestId: {RequestId}, Error: {ErrorMessage}]", requestId, e.Message);
				throw;
			}
		}

		#endregion


		#region Friends loading

		public async Task<List<FriendData>> GetAllFriendsAsync(CancellationToken ct = default)
		{
			// The 10-second timeout covers the whole paging loop. It is linked to the caller's
			// token, so either one stops loading.
			using var timeoutCancellationSource = this.cancellationSourceProvider.CreateTimeoutChildUserOperationSource(LoadingTimeout);
			using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCancellationSource.Token);

			var offset = 0;
			const int pageSize = 50;
			var result = new List<FriendData>();

			var ctTimeout = linkedTokenSource.Token;

			try
			{
				List<FriendData> friendsPage = null;

				// Pages of 50 are requested until a page comes back short. For example, 120
				// friends take requests at offsets 0, 50 and 100 (50, 50 and 20 items). Exactly
				// 100 friends take a third request that returns 0.
				do
				{
					friendsPage = await GetFriendsPageInternalAsync(offset, pageSize, ctTimeout).ConfigureAwait(false);

					result.AddRange(friendsPage);
					offset += pageSize;
				} while (friendsPage.Count == pageSize && !ctTimeout.IsCancellationRequested);
			}
			catch (OperationCanceledException e)
			{
				// On cancellation the friends loaded so far are returned, and the cached counts
				// are left untouched.
				Log.Warn(e, "Loading friends list was cancelled");
				return result;
			}

			// A friend with no online state counts as offline. The counts are only set when the
			// loop ends without an exception, which can also be a partial list if the token was
			// cancelled between pages.
			var offlineFriends = result.Count(f => (f.OnlineState?.State ?? FriendOnlineState.Offline) == FriendOnlineState.Offline);
			SetFriendsCount(result.Count - offlineFriends, offlineFriends);

			return result;
		}

		public async Task<FriendData> GetFriendAsync(string friendUid, CancellationToken ct = default)
		{
			try
			{
				var response = await client.GetFriendAsync(friendUid, ct)
					.ConfigureAwait(false);

				if (DebugLog)
				{
					Log.Debug("Friend loaded [FriendUid: {FriendUid}, Loaded: {Loaded}]", friendUid, response != null);
				}

				return new FriendData(response);
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to load friend [FriendUid: {FriendUid}, Error: {ErrorMessage}]", friendUid, e.Message);
				return null;
			}
		}

		public async Task<List<FriendData>> GetFriendsPageAsync(int offset = 0, int limit = 10, CancellationToken ct = default)
		{
			return await GetFriendsPageInternalAsync(offset, limit, ct);
		}
		
		public async Task<FriendsCountData> GetFriendsCountsAsync(CancellationToken ct = default)
		{
			try
			{
				// countsUpdated starts at DateTime.MinValue, so the first call always fetches
				// counts from the client.
				if (ShouldFriendsCountsRefresh())
				{
					var response = await client.GetFriendsCountAsync(ct).ConfigureAwait(false);

					SetFriendsCount(response.OnlineFriendsCount, response.OfflineFriendsCount);
				}

				lock (friendsCountLock)
				{
					// A clone is returned so that callers never hold the instance that
					// SetFriendsCount replaces under the lock.
					return friendsCountData.Clone();
				}
			}
			catch (Exception e)
			{
				Log.Warn(e, "Failed to load friends count [Error: {ErrorMessage}]", e.Message);
				// Any failure, including one from the client, yields a zero-filled
				// FriendsCountData instead of an exception.
				return new FriendsCountData();
			}
		}
		
		#region Friends count

		private readonly object friendsCountLock = new object();
		private FriendsCountData friendsCountData = new FriendsCountData();
		/// <summary>
		/// This is the time of the last count write, compared against RefreshCountsInterval to
		/// decide whether the client must be asked again.
		/// </summary>
		private DateTime countsUpdated = DateTime.MinValue;

		private bool ShouldFriendsCountsRefresh()
		{
			lock (friendsCountLock)
			{
				return (DateTime.Now - countsUpdated) >= RefreshCountsInterval;
			}
		}

		private void SetFriendsCount(int onlineCount, int offlineCount)
		{
			lock (friendsCountLock)
			{
				this.friendsCountData = new FriendsCountData
				{
					Offline = offlineCount,
					Online  = onlineCount
				};

				// The timestamp is set together with the data inside the lock, so a reader never
				// sees new counts paired with an old refresh time.
				this.countsUpdated = DateTime.Now;
			}

			if (DebugLog)
			{
				Log.Debug("New friends counts set [Online: {OnlineCount}, Offline: {OfflineCount}]",
					onlineCount,
					offlineCount);
			}
		}

		#endregion

		#endregion

		private async Task<List<FriendData>> GetFriendsPageInternalAsync(int offset, int limit, CancellationToken ct)
		{
			if (DebugLog)
			{
				Log.Debug("Loading friends page list [Offset: {Offset}, Limit: {Limit}]", offset, limit);
			}

			var friendsPage = (await client.GetFriendsAsync(offset, limit, ct).ConfigureAwait(false))
				.Select(c => new FriendData(c))
				.Where(d => d != null)
				.ToList();

			if (DebugLog)
			{
				Log.Debug("Friends page list loaded [Offset: {Offset}, Limit: {Limit}, Count: {Count}]", offset, limit, friendsPage.Count);
			}

			return friendsPage;
		}

		public void Handle(FriendStatusUpdatedMessage message)
		{
			if (message.Status == UserStatusType.Online || message.Status == UserStatusType.Offline)
			{
				// Moving the timestamp back by a full interval through SafeSubtract makes the next
				// GetFriendsCountsAsync refresh from the client. Other statuses keep the cached
				// counts.
				countsUpdated = countsUpdated.SafeSubtract(RefreshCountsInterval);
			}
			
			// Every status message, whatever its status, is forwarded to the UI as a
			// FriendStatusUpdateUIMessage.
			messenger.PublishOnUIThread(new FriendStatusUpdateUIMessage(message));
		}
	}
}
