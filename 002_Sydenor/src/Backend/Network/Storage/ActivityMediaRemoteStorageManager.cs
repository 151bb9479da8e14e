/*
 * Uploads activity snapshot images to signed URLs, lists stored media URLs and asks the activity
 * backend to persist chosen media. PublishAsync gets a signed URL for the session and snapshot
 * type, encodes the image to match the URL's extension, then PUTs the bytes through the HTTP
 * request manager. PersistSelected needs the server activity id; when the activity has none yet,
 * the request is parked in a dictionary keyed by local id. The upload status handler later takes
 * the parked request, fills in the server id from the message and runs PersistSelected again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Network.Storage.Api;
using Sydenor.Backend.Snapshots.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network.Storage
{
	public class ActivityMediaRemoteStorageManager : EventAggregatorSubscriber, IRemoteStorage<SnapshotImageInfo>, IHandle<ActivityUploadStatusMessage>
	{
		private readonly IHttpRequestManager requestManager;
		private readonly IBffActivityClient bffActivityClient;
		private readonly IActivityManager activityManager;
		
		/// <summary>
		/// Parked requests by local activity id; TryAdd keeps the first one, so a second request
		/// for the same id while one is pending is not stored.
		/// </summary>
		private readonly ConcurrentDictionary<string, PersistMediaActivityInfo> unfinishedPersistenceRequests =
			new ConcurrentDictionary<string, PersistMediaActivityInfo>();

		public ActivityMediaRemoteStorageManager(IHttpRequestManager requestManager, IBffActivityClient bffActivityClient, IActivityManager activityManager) : base(null, true)
		{
			this.requestManager = requestManager;
			this.bffActivityClient = bffActivityClient;
			this.activityManager = activityManager;
		}
		
		public async Task PublishAsync(SnapshotImageInfo activityImage)
		{
			var mediaInfo = new RemoteStorageMediaInfo(
				await bffActivityClient.GetActivityMediaSignedUrlAsync(activityImage.TrainingSessionId.ToString(),
					activityImage.SnapshotType.ToSnapshotString()).ConfigureAwait(false));
			
			// Only jpg, jpeg and png are accepted; any other extension throws before anything is
			// uploaded.
			switch (mediaInfo.Extension)
			{
				case "jpg":
				case "jpeg":
					activityImage.EncodeToJpg();
					break;
				case "png":
					activityImage.EncodeToPng();
					break;
				default:
					throw new ArgumentException($"Unsupported media extension [{mediaInfo.Extension}].");
			}
			
			await new ActivityMediaBaseSignedUrlUploadOperation(mediaInfo.Url, activityImage)
				.SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
		}
		
		public async Task<List<RemoteStorageMediaInfo>> GetMediaUrls(string activitySessionId)
		{
			if (string.IsNullOrEmpty(activitySessionId))
			{
				throw new ArgumentException("ActivitySessionId must be provided.");
			}
			
			var mediaUrls = await bffActivityClient.GetActivityMediaUrlsAsync(activitySessionId)
				.ConfigureAwait(false);
			
			return mediaUrls.Select(url => new RemoteStorageMediaInfo(url)).ToList();
		}
		
		public async Task PersistSelected(PersistMediaActivityInfo persistInfo)
		{
			if (persistInfo == null)
			{
				throw new ArgumentNullException(nameof(persistInfo));
			}
			
			string activityId = persistInfo.ActivityId;

			if (string.IsNullOrEmpty(activityId))
			{
				if (persistInfo.ActivityLocalId == default)
				{
					throw new ArgumentException("ActivityId or ActivityLocalId must be provided.");
				}
				
				// Consulted only when no server id was given; an empty result means the activity
				// is not uploaded yet.
				activityId = activityManager.GetServerId(persistInfo.ActivityLocalId);
			}
			
			if (string.IsNullOrEmpty(activityId))
			{
				Log.Info("Activity {ActivityLocalId} is not uploaded yet, persisting media later.", persistInfo.ActivityLocalId);
				unfinishedPersistenceRequests.TryAdd(persistInfo.ActivityLocalId.ToString(), persistInfo);
				return;
			}

			// Checked after parking, so a parked request without a session id throws only when
			// retried from the handler, where the exception is logged.
			if (persistInfo.ActivitySessionId == default)
			{
				throw new ArgumentException("ActivityId and sessionId must be provided.");
			}

			// No names means nothing to persist, so no backend call is made.
			if (persistInfo.MediaNames == null || !persistInfo.MediaNames.Any())
			{
				return;
			}

			await bffActivityClient.PersistActivityMediaAsync(
				activityId,
				persistInfo.ActivitySessionId.ToString(),
				persistInfo.MediaNames
			).ConfigureAwait(false);
		}
		
		async void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
		{
			if (message == null)
			{
				return;
			}

			// Every state other than Cancelled and Uploading triggers the retry.
			if (message.State is ActivityUploadState.Cancelled or ActivityUploadState.Uploading)
			{
				return;
			}
			
			if (unfinishedPersistenceRequests.IsEmpty)
			{
				return;
			}

			// TryRemove hands the request to this call alone, so each parked request is retried
			// once per removal; if the message carries no server id, PersistSelected parks it
			// again.
			if (!unfinishedPersistenceRequests.TryRemove(message.ActivityLocalId.ToString(), out var persistInfo))
			{
				return;
			}

			// The message supplies the server id, so PersistSelected skips the local-id lookup.
			persistInfo.ActivityId = message.ActivityId;
			try
			{
				await PersistSelected(persistInfo);
			} 
			catch (Exception e)
			{
				Log.Warn(e, "Failed to persist media for activity {ActivityId}", persistInfo.ActivityId);
			}
		}

		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
	}
}
