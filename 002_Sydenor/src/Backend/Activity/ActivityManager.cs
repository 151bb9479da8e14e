/*
 * Turns finished training activities into stored records and uploads them, choosing between the
 * gateway upload of ActivityData and the signed-URL upload of ActivityUploadData through the
 * NewActivityUpload feature flag. An upload first saves the record through the DAO, then sends it.
 * On success it records the server ID, marks the state Uploaded and deletes the local record, so a
 * stored record is one whose send has not yet succeeded. DataInit resends such leftovers in the
 * background, and TryReuploadActivityAsync resends one on request. Upload state and server IDs
 * live in two in-memory dictionaries guarded by stateLock, and each state change is published to
 * the messenger.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Newtonsoft.Json;
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Activity.Model.Upload;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Health;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.Exceptions;
using Sydenor.Backend.Network.Storage.Api;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;
using Formatting = Newtonsoft.Json.Formatting;

namespace Sydenor.Backend.Activity
{
    public class ActivityManager : EventAggregatorSubscriber, 
        IActivityManager, ICachedData, IUserDataLoader
    {
        public bool WaitForDataInit => false;

        /// <summary>
        /// These two values feed the linear-delay retry policy of the ActivityData gateway upload;
        /// the signed-URL path does not use them.
        /// </summary>
        private const int UploadSendRetryMax = 3;
        private const int UploadSendIntervalSeconds = 5;

        public ActivityManager(IActivityDao dao, IHttpRequestManager requestManager, IBffActivityClient bffActivityClient,
            IHealthActivityManager healthActivityManager, IFeatureFlagManager featureFlagManager) 
            : base(null, true)
        {
            this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
            this.bffActivityClient = bffActivityClient;
            this.dao = dao ?? throw new ArgumentNullException(nameof(dao));
            this.featureFlagManager = featureFlagManager;
            this.healthActivityManager = healthActivityManager ?? throw new ArgumentNullException(nameof(healthActivityManager));
        }

        /// <summary>
        /// Resends each record left in local storage, ActivityData first and then
        /// ActivityUploadData. The two loads sit in separate try blocks, so a failure in one does
        /// not skip the other. Uploads start unawaited with CancellationToken.None, so ct only
        /// affects the loading step.
        /// </summary>
        public async Task DataInit(CancellationToken ct)
        {
            try
            {
                List<ActivityData> localActivities = await LoadLocalActivitiesAsync(ct);
                foreach (ActivityData legacyTrainingActivity in localActivities)
                {
                    // Don't await - upload activity on background
                    UploadActivityInternalAsync(legacyTrainingActivity, CancellationToken.None).AsyncCall();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load and upload local activities (Old). [Cause: {Message}]", e.Message);
            }

            try
            {
                List<ActivityUploadData> localActivities = await LoadLocalNewActivitiesAsync(ct);
                foreach (ActivityUploadData newTrainingActivity in localActivities)
                {
                    // Don't await - upload activity on background
                    UploadNewActivityInternalAsync(newTrainingActivity, CancellationToken.None).AsyncCall();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load and upload local activities (New). [Cause: {Message}]", e.Message);
            }
        }

        /// <summary>
        /// Only stores the activity, in the format the feature flag currently selects; nothing is
        /// uploaded here.
        /// </summary>
        public async Task SaveAsync(ITrainingActivity activity, CancellationToken ct = default)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            IActivityData data = featureFlagManager.GetBool(FeatureFlag.NewActivityUpload) switch
            {
                true => ActivityUploadDataHelper.FromTrainingActivity(activity),
                false => ActivityDataHelper.FromTrainingActivity(activity),
            };
            await SaveInternalAsync(data, ct);
        }

        /// <summary>
        /// Returns null for an activity this instance has not uploaded, since the mapping is only
        /// held in memory.
        /// </summary>
        public string GetServerId(Guid localId)
        {
            lock (stateLock)
            {
                return activityLocalIdToServerId.GetValueOrDefault(localId);
            }
        }
        
        /// <summary>
        /// Activities this instance has never handled report None.
        /// </summary>
        public ActivityUploadState GetActivityUploadState(Guid localId)
        {
            lock (stateLock)
            {
                return activityUploadState.GetValueOrDefault(localId, ActivityUploadState.None);
            }
        }

        /// <summary>
        /// Clears the stored records only; the in-memory state and server-ID maps are kept.
        /// </summary>
        public void ClearCachedData()
        {
            dao.RemoveAll();
        }

        /// <summary>
        /// Rejects a second upload while the same LocalId is still Uploading. The record is saved
        /// before sending, so a failed upload leaves a copy for TryReuploadActivityAsync or the
        /// next DataInit. The health save does not depend on the upload's outcome.
        /// </summary>
        public async Task<string> UploadActivityAsync(ITrainingActivity trainingActivity, CancellationToken ct)
        {
            if (trainingActivity == null)
            {
                throw new ArgumentNullException(nameof(trainingActivity));
            }

            if (IsActivitySending(trainingActivity.LocalId))
            {
                throw new InvalidOperationException($"Upload of activity with local ID {trainingActivity.LocalId} is already in progress");
            }

            // Don't await - upload HA activity on the background
            healthActivityManager.SaveHealthActivityAsync(trainingActivity).AsyncCall();

            if (featureFlagManager.GetBool(FeatureFlag.NewActivityUpload))
            {
                ActivityUploadData trainingActivityData = ActivityUploadDataHelper.FromTrainingActivity(trainingActivity);
                await SaveInternalAsync(trainingActivityData, ct);
                return await UploadNewActivityInternalAsync(trainingActivityData, ct);
            }
            
            ActivityData activityData = ActivityDataHelper.FromTrainingActivity(trainingActivity);
            await SaveInternalAsync(activityData, ct);
            return await UploadActivityInternalAsync(activityData, ct);
        }

        public async Task<string> TryReuploadActivityAsync(Guid localId, CancellationToken ct)
        {
            if (localId == Guid.Empty)
            {
                throw new ArgumentException("Local ID cannot be empty", nameof(localId));
            }
            
            if (IsActivitySending(localId))
            {
                throw new InvalidOperationException($"Upload of activity with local ID {localId} is already in progress");
            }

            // The flag value at call time picks which directory is searched, so a record stored in
            // the other format is reported as not found.
            if (featureFlagManager.GetBool(FeatureFlag.NewActivityUpload))
            {
                ActivityUploadData? trainingActivityData = await LoadLocalNewActivityAsync(localId, ct);
                if (trainingActivityData == null)
                {
                    throw new InvalidOperationException($"Re-upload attempt of activity with local ID {localId} failed, activity not found");
                }

                return await UploadNewActivityInternalAsync(trainingActivityData, ct);
            }
            
            ActivityData? legacyTrainingActivityData = await LoadLocalActivityAsync(localId, ct);
            if (legacyTrainingActivityData == null)
            {
                throw new InvalidOperationException($"Re-upload attempt of activity with local ID {localId} failed, activity not found");
            }

            return await UploadActivityInternalAsync(legacyTrainingActivityData, ct);
        }

        private async Task<string> UploadNewActivityInternalAsync(ActivityUploadData? trainingActivity, CancellationToken ct)
        {
            if (trainingActivity == null)
            {
                throw new ArgumentNullException(nameof(trainingActivity));
            }
            
            try
            {
                UpdateActivityUploadState(trainingActivity, ActivityUploadState.Uploading);

                // The end time is the start plus the elapsed seconds; for example, a start at
                // 08:00:00 UTC with 5400 seconds gives 09:30:00 UTC.
                DateTime uploadEndTime = trainingActivity.Attributes.StartDateUtc.AddSeconds(trainingActivity.Attributes.ElapsedTimeSeconds);
                ActivityUploadContractData contractResponse = await bffActivityClient.GetActivitySignedUrlAsync(uploadEndTime, ct);
                
                // The user section is filled with the IP address and coordinates returned by the
                // contract call before the record is sent.
                ActivityUploadDataHelper.CompleteUserLocation(trainingActivity.User, contractResponse.IpAddress, contractResponse.LatLon);
                
                // The record is sent to the signed URL from the contract, through the request
                // manager on the Activities queue.
                ActivityBaseSignedUrlUploadOperation operation = new(contractResponse.UploadUrl, trainingActivity, ct);
                await operation.SendAsync(requestManager, QueueId.Activities).ConfigureAwait(false);
                // The server ID is stored before the state turns Uploaded because
                // UpdateActivityUploadState reads it to fill the published message.
                lock (stateLock)
                {
                    activityLocalIdToServerId[trainingActivity.LocalId] = contractResponse.ActivityId;
                }
                UpdateActivityUploadState(trainingActivity, ActivityUploadState.Uploaded);
                // The local copy is removed only after a successful send, so a failed upload stays
                // available for resending.
                Delete(trainingActivity.LocalId);

                return contractResponse.ActivityId;
            }
            catch (Exception e)
            {
                // Each failure marks the state Error and is rethrown after logging. Validation and
                // response errors are logged as errors; anything else, cancellation included, is
                // logged as a warning.
                UpdateActivityUploadState(trainingActivity, ActivityUploadState.Error);

                switch (e)
                {
                    case ApiGatewayValidationException e1:
                        Log.Error(e, "Activity upload failed [LocalId: {LocalId}, StartTime: {StartTime}, Cause: {Message}]", trainingActivity.LocalId, trainingActivity.Attributes.StartDateUtc, e1.Error != null ? e1.Error.ToString() : e.Message); 
                        break;
                    
                    case ApiGatewayResponseException e2:
                        Log.Error(e, "Activity upload failed [LocalId: {LocalId}, StartTime: {StartTime}, Cause: {Message}", trainingActivity.LocalId, trainingActivity.Attributes.StartDateUtc, e2.ToString()); 
                        break;
                    
                    default:
                        Log.Warn(e, "Activity upload failed [LocalId: {LocalId}, StartTime: {StartTime}, Cause: {Message}", trainingActivity.LocalId, trainingActivity.Attributes.StartDateUtc, e.Message);
                        break;
                }

                throw;
            }
        }
        
        /// <summary>
        /// Follows the same flow as the signed-URL upload, except that the gateway operation itself
        /// returns the server ID.
        /// </summary>
        private async Task<string> UploadActivityInternalAsync(ActivityData? trainingActivity, CancellationToken ct)
        {
            if (trainingActivity == null)
            {
                throw new ArgumentNullException(nameof(trainingActivity));
            }

            try
            {
                UpdateActivityUploadState(trainingActivity, ActivityUploadState.Uploading);

                // Legacy gateway upload with a linear-delay retry policy.
                string serverId = await new ActivityUploadApiGatewayOperation(trainingActivity, ct, new RetryHttpRequestAsyncPolicy.Builder()
                        .WithLinearDelay(UploadSendRetryMax, UploadSendIntervalSeconds)
                        .Build())
                    .SendAsync(requestManager, QueueId.Activities).ConfigureAwait(false);

                lock (stateLock)
                {
                    activityLocalIdToServerId[trainingActivity.LocalId] = serverId;
                }
                UpdateActivityUploadState(trainingActivity, ActivityUploadState.Uploaded);
                Delete(trainingActivity.LocalId);
                return serverId;
            }
            catch (Exception e)
            {
                // Failure handling mirrors the signed-URL path but logs StartTimeUtc in place of
                // the attribute start date.
                UpdateActivityUploadState(trainingActivity, ActivityUploadState.Error);

                switch (e)
                {
                    case ApiGatewayValidationException e1:
                        Log.Error(e, "Activity upload failed [LocalId: {LocalId}, StartTime: {StartTime}, Cause: {Message}]", trainingActivity.LocalId, trainingActivity.StartTimeUtc, e1.Error != null ? e1.Error.ToString() : e.Message); 
                        break;
                    
                    case ApiGatewayResponseException e2:
                        Log.Error(e, "Activity upload failed [LocalId: {LocalId}, StartTime: {StartTime}, Cause: {Message}", trainingActivity.LocalId, trainingActivity.StartTimeUtc, e2.ToString()); 
                        break;
                    
                    default:
                        Log.Warn(e, "Activity upload failed [LocalId: {LocalId}, StartTime: {StartTime}, Cause: {Message}", trainingActivity.LocalId, trainingActivity.StartTimeUtc, e.Message);
                        break;
                }

                throw;
            }
        }
        
        #region Features status

        /// <summary>
        /// Publishes only on a real change, so setting the same state twice is a no-op. The server
        /// ID is read under the same lock as the update, so the message pairs them consistently.
        /// Publishing happens after the lock is released, so subscribers never run while holding
        /// it.
        /// </summary>
        private void UpdateActivityUploadState(IActivityData trainingActivity, ActivityUploadState newState)
        {
            Guid localActivityId = trainingActivity.LocalId;
            string? serverActivityId;

            lock (stateLock)
            {
                if (activityUploadState.TryGetValue(localActivityId, out ActivityUploadState oldState)
                    && newState == oldState)
                {
                    // No change, do nothing
                    return;
                }

                activityUploadState[localActivityId] = newState;
                serverActivityId = activityLocalIdToServerId.GetValueOrDefault(localActivityId);
            }
            // The message carries a null server ID until an upload has succeeded; when messenger
            // is null, nothing is published.
            messenger?.PublishOnCurrentThread(new ActivityUploadStatusMessage(localActivityId, serverActivityId, newState, ActivityDataAdapter.GetRouteId(trainingActivity)));
        }

        #endregion Features status

        #region DAO

        private void Delete(Guid localActivityId)
        {
            dao.Delete(localActivityId);
        }

        /// <summary>
        /// Only Uploading counts as sending; after Error or Uploaded, a new attempt is allowed.
        /// </summary>
        private bool IsActivitySending(Guid localId)
        {
            lock (stateLock)
            {
                return activityUploadState.TryGetValue(localId, out ActivityUploadState state) 
                       && state == ActivityUploadState.Uploading;
            }
        }

        /// <summary>
        /// The DAO calls are synchronous, so they run on the thread pool; ct only stops a call that
        /// has not started yet.
        /// </summary>
        private async Task SaveInternalAsync(IActivityData data, CancellationToken ct)
        {
            await Task.Run(() => dao.Save(data), ct);
        }
        
        private async Task<List<ActivityData>> LoadLocalActivitiesAsync(CancellationToken ct = default)
        {
            return await Task.Run(() => dao.LoadAll<ActivityData>(), ct);
        }

        private async Task<ActivityData?> LoadLocalActivityAsync(Guid localId, CancellationToken ct = default)
        {
            return await Task.Run(() => dao.Load<ActivityData>(localId), ct);
        }
        
        private async Task<List<ActivityUploadData>> LoadLocalNewActivitiesAsync(CancellationToken ct = default)
        {
            return await Task.Run(() => dao.LoadAll<ActivityUploadData>(), ct);
        }

        private async Task<ActivityUploadData?> LoadLocalNewActivityAsync(Guid localId, CancellationToken ct = default)
        {
            return await Task.Run(() => dao.Load<ActivityUploadData>(localId), ct);
        }
        

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Both maps are keyed by LocalId and are only touched under stateLock, because uploads
        /// from DataInit and from callers can run at the same time.
        /// </summary>
        private readonly Dictionary<Guid, string> activityLocalIdToServerId = new();
        private readonly Dictionary<Guid, ActivityUploadState> activityUploadState = new();
        private readonly object stateLock = new();
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IHttpRequestManager requestManager;
        private readonly IBffActivityClient bffActivityClient;
        private readonly IHealthActivityManager healthActivityManager;
        private readonly IActivityDao dao;
        #endregion DAO
    }
}
