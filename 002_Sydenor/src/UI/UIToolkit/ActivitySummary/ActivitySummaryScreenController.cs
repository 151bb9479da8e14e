/*
 * Drives the activity summary screen for one recorded activity by linking the
 * ActivitySummaryScreen view to the activity, friend, snapshot, profile and URL services it
 * resolves from IoC. Awake must run before Init, because Init pushes the activity's server id and
 * upload state to the screen. After that, the upload state changes through
 * ActivityUploadStatusMessage and ActivityCreatedMessage, through ReUploadAction, and through a
 * per-frame check in Update that shows Uploaded as Pending after a fixed interval. Buttons on the
 * screen call the public methods to open Riders Portal pages, save snapshot choices and FTP, and
 * upload personal-record images. Snapshot and FTP choices are mirrored to the companion app's
 * SignalR state, and the IHandle methods apply actions that arrive from the companion app.
 */
using QRDialog = Sydenor.UI.UIToolkit.Common.Dialogs.QRDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Caliburn.Micro;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Composers;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Snapshots;
using Sydenor.Backend.Snapshots.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Dialog.QR;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class ActivitySummaryScreenController : 
        UitkScreenController,
        IHandle<CompAppActionMessage>,
        IHandle<CompAppActionMessage<CompAppSelectSnapshots>>,
        IHandle<ActivityUploadStatusMessage>,
        IHandle<ActivityCreatedMessage>
    {
        private ActivitySummaryScreen screen;
        private IActivityManager activityManager;
        private IUserProfileManager userProfileManager;
        private IFriendManager friendManager;
        private ISnapshotManager snapshotManager;
        private IFeatureFlagManager featureFlagManager;
        private SydenorUrlProvider urlProvider;
        
        /// <summary>
        /// Completed with true in OnAppear when the screen is pushed, so callers can await
        /// ScreenPushedToStackTask to learn that the screen is on the stack.
        /// </summary>
        private readonly TaskCompletionSource<bool> screenPushed = new TaskCompletionSource<bool>();
        public Task<bool> ScreenPushedToStackTask => screenPushed.Task;
        
        /// <summary>
        /// Started in Awake and restarted by ReUploadAction. DoActivityProcessCheck compares its
        /// Now against ActivityProcessCheckInterval.
        /// </summary>
        private IClock activityProcessCheckClock;
        private static readonly TimeSpan ActivityProcessCheckInterval = TimeSpan.FromSeconds(5);
        public Guid ActivityLocalId { get; private set; }
        /// <summary>
        /// Filled only through TrySetActivityServerId. While it is null or empty, portal links fall
        /// back to the My Activities page, and ActivityCreatedMessage cannot match.
        /// </summary>
        private string activityServerId;
        private Guid trainingSessionId;
        private Guid eventSessionId;
        private ActivityUploadState activityUploadState;

        private ISignalRAppStateProvider signalRAppStateProvider;

        // keeps track of the original number of snapshots for analytic purpose when the user exits the screen
        int originalSnaphotCount;

        /// <summary>
        /// GetComponent expects the ActivitySummaryScreen on the same GameObject. Init and every
        /// screen update depend on this lookup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<ActivitySummaryScreen>();

            activityManager = IoC.Get<IActivityManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            friendManager = IoC.Get<IFriendManager>();
            snapshotManager = IoC.Get<ISnapshotManager>();
            featureFlagManager = IoC.Get<IFeatureFlagManager>();
            urlProvider = IoC.Get<SydenorUrlProvider>();

            activityProcessCheckClock = new ClockDefault();

            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        protected void Update()
        {
            DoActivityProcessCheck();
        }

        /// <summary>
        /// Seeds the server id and upload state from the activity manager, then shows that state at
        /// once, so the screen is correct before any status message arrives.
        /// </summary>
        public void Init(Guid activityLocalIdToSet, Guid trainingSessionIdToSet)
        {
            ActivityLocalId = activityLocalIdToSet;
            trainingSessionId = trainingSessionIdToSet;
            
            // Stored only while no server id is known yet. A later upload status message can still
            // fill it in.
            var activityIdFromClient = activityManager.GetServerId(activityLocalIdToSet);
            TrySetActivityServerId(activityIdFromClient);

            var activityUploadStateFromClient = activityManager.GetActivityUploadState(activityLocalIdToSet);
            activityUploadState = activityUploadStateFromClient;
            screen.UpdateUploadInfo(activityUploadState);
        }

        /// <summary>
        /// Must be called before ShowLeaderboardOnRidersPortal, which refuses to run while the id
        /// is still the default Guid.
        /// </summary>
        public void SetEventId(Guid eventSessionIdToSet)
        {
            eventSessionId = eventSessionIdToSet;
        }

        public async Task SendFriendRequest(string firebaseUid)
        {
            await friendManager.SendFriendRequestAsync(firebaseUid);
        }

        /// <summary>
        /// Fetches the friend list once and marks each rider whose FirebaseUid matches any friend.
        /// The cost is riders times friends: for example, 3 riders and 10 friends make up to 30
        /// comparisons, and each match calls SetAsFriend once.
        /// </summary>
        public async Task IdentifyFriendsInFlyByRiders(IEnumerable<ActivitySummaryFlyByRiderViewModel> flybyRiders)
        {
            var friends = await friendManager.GetAllFriendsAsync();
            foreach (var rider in flybyRiders)
            {
                if (friends.Any(f => f.FirebaseUid == rider.FirebaseUid))
                {
                    rider.SetAsFriend();
                }
            }
        }

        public async Task IdentifyFriendsInEventLeaderboard(IEnumerable<ActivitySummaryEventLeaderboardEntryViewModel> results)
        {
            var friends = await friendManager.GetAllFriendsAsync();
            foreach (var entry in results)
            {
                if (friends.Any(f => f.FirebaseUid == entry.FirebaseUid))
                {
                    entry.SetAsFriend();
                }
            }
        }

        /// <summary>
        /// Builds the public URL first so it can serve as the fallback. With an external browser,
        /// it tries an authenticated URL and opens the public one if anything in the try block
        /// throws. Without one, it shows the public URL as a QR code. The authenticated path also
        /// falls back to My Activities while the state is Pending, but the public URL checks only
        /// the server id.
        /// </summary>
        public async Task ShowActivityOnRidersPortal()
        {
            var publicUrl = string.IsNullOrEmpty(activityServerId)
                ? urlProvider.GetPublicUrl(RidersPortalAuthUrl.MyActivities.ToPublic())
                : urlProvider.GetPublicUrl(RidersPortalAuthUrl.ActivityDetail.ToPublic(), activityServerId);

            if (AppConfig.CanUseExternalBrowser)
            {
                try
                {
                    Uri authUrl;
                    if (string.IsNullOrEmpty(activityServerId) || activityUploadState == ActivityUploadState.Pending)
                    {
                        authUrl = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.MyActivities);    
                    }
                    else
                    {
                        authUrl = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.ActivityDetail, activityServerId);    
                    }
                    
                    // The await can outlast the screen, so nothing is opened for a screen that has
                    // already been destroyed.
                    if (IsDestroyed)
                    {
                        return;
                    }

                    UIUtils.OpenUrl(authUrl);
                }
                catch
                {
                    UIUtils.OpenUrl(publicUrl);
                }
            }
            else
            {
                var dialog = QRDialog.Create(QRDialogViewModelFactory.CreateFromStringUrl(publicUrl.ToString(), I18n.Get("ActivitySummaryUploadRidersPortalButton")));
                screen.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Uses the same authenticated-then-public fallback and QR path as
        /// ShowActivityOnRidersPortal, keyed by eventSessionId. It only logs and returns when
        /// SetEventId was never called.
        /// </summary>
        public async Task ShowLeaderboardOnRidersPortal()
        {
            if (eventSessionId == default)
            {
                Log.Error("Event ID is not set. Redirecting to the event leaderboard is not possible.");
                return;
            }

            var publicUrl = urlProvider.GetPublicUrl(RidersPortalAuthUrl.EventLeaderboard.ToPublic(), eventSessionId);

            if (AppConfig.CanUseExternalBrowser)
            {
                try
                {
                    var authUrl = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.EventLeaderboard, eventSessionId);
                    
                    if (IsDestroyed)
                    {
                        return;
                    }

                    UIUtils.OpenUrl(authUrl);
                }
                catch
                {
                    UIUtils.OpenUrl(publicUrl);
                }
            }
            else
            {
                var dialog = QRDialog.Create(QRDialogViewModelFactory.CreateFromStringUrl(publicUrl.ToString(), I18n.Get("EventLeaderboardFullLeaderboardButton")));
                screen.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Only segmentId is checked; routeId is passed on as given to both the public and the
        /// authenticated URL.
        /// </summary>
        public async Task ShowSegmentLeaderboardOnRidersPortal(int routeId, string segmentId)
        {
            if (segmentId.IsNullOrEmpty())
            {
                Log.Error("Segment ID is not set. Redirecting to the segment leaderboard is not possible.");
                return;
            }

            var publicUrl = urlProvider.GetPublicUrl(RidersPortalAuthUrl.SegmentLeaderboard.ToPublic(), routeId, segmentId);

            if (AppConfig.CanUseExternalBrowser)
            {
                try
                {
                    var authUrl = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.SegmentLeaderboard, routeId, segmentId);

                    if (IsDestroyed)
                    {
                        return;
                    }

                    UIUtils.OpenUrl(authUrl);
                }
                catch
                {
                    UIUtils.OpenUrl(publicUrl);
                }
            }
            else
            {
                var dialog = QRDialog.Create(QRDialogViewModelFactory.CreateFromStringUrl(publicUrl.ToString(), I18n.Get("FullLeaderboardButton")));
                screen.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Restarts the process-check clock and shows Uploading before awaiting the re-upload, so
        /// the user sees feedback at once. Later states arrive through ActivityUploadStatusMessage.
        /// The call cannot be cancelled.
        /// </summary>
        public async Task ReUploadAction()
        {
            activityProcessCheckClock = new ClockDefault();
            activityUploadState = ActivityUploadState.Uploading;
            screen.UpdateUploadInfo(activityUploadState);

            await activityManager.TryReuploadActivityAsync(ActivityLocalId, CancellationToken.None);
        }

        /// <summary>
        /// The early return on push means the scroll hint only appears when the screen reappears
        /// without being pushed. It is started through AsyncCall and is not awaited.
        /// </summary>
        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            if (pushed)
            {
                screenPushed.SetResult(true);
                return;
            }

           screen.ShowScrollHint().AsyncCall();
        }

        /// <summary>
        /// Fires the close analytics before persisting. For example, with originalSnaphotCount 4,
        /// two selected snapshots and modified true, it reports
        /// "snapshots/modified/original-count/4/new-count/2". The server id can still be empty here
        /// if no upload status has supplied it.
        /// </summary>
        public async Task PersistSelectedSnapshots(ActivitySummaryViewModel viewModel,
            List<string> selectedSnapshots, bool modified)
        {
            (screen.AnalyticName + "/close").Fire(modified
                ? $"snapshots/modified/original-count/{originalSnaphotCount}/new-count/{selectedSnapshots.Count}"
                : $"snapshots/unmodified/count/{selectedSnapshots.Count}");
            
            PersistMediaActivityInfo selectedSnapshotsInfo = new(activityServerId, viewModel.ActivityLocalId, viewModel.TrainingSessionId, selectedSnapshots);
            await snapshotManager.PersistSelectedSnapshots(selectedSnapshotsInfo);
        }

        /// <summary>
        /// The variable named oldFtp holds FtpTestResult.NewFtp, and it is also the value that gets
        /// saved. With NewFtp 250 and UserFtp 240, the analytics read "improvement/True", and
        /// saving writes 250. The analytics fire whether or not shouldSave is set.
        /// </summary>
        public void SaveFtpOnFtpTest(WorkoutActivitySummaryViewModel viewModel, bool shouldSave)
        {
            if (viewModel?.FtpTestResult == null)
            {
                return;
            }

            var oldFtp = viewModel.FtpTestResult.NewFtp;
            var newFtp = viewModel.FtpTestResult.UserFtp;
            (screen.AnalyticName + "/close").Fire($"ftp-test/save/{shouldSave}/improvement/{oldFtp > newFtp}");
            
            if (!shouldSave)
                return;
            
            userProfileManager.Save(u => u.WithFtp(oldFtp));
        }

        /// <summary>
        /// Loads the snapshots for the current training session, which Init must already have set,
        /// and mirrors them to the companion app.
        /// </summary>
        public async Task<ActivitySummarySnapshotsViewModel> GetUploadedSnapshots()
        {
            var data = await snapshotManager.GetUploadedSnapshots(trainingSessionId);
            // Stores the starting count so the close analytics can report original against new.
            // A missing SelectedMedia list counts as zero snapshots.
            originalSnaphotCount = data.SelectedMedia?.Count ?? 0;

            // If UploadedImages is null, the provider receives null in place of the name list.
            signalRAppStateProvider?.UpdateSnapshots(data.UploadedImages?.Select(x => x.Name), data.SelectedMedia?.ToList());
            
            return data;
        }

        /// <summary>
        /// Runs every frame but only acts in the Uploaded state. Switching to Pending leaves that
        /// state, so it fires once per Uploaded state. The clock is not reset when Uploaded
        /// arrives: if Uploaded comes at 2 s, Pending shows at 5 s; if it comes at 8 s, Pending
        /// shows on the next frame.
        /// </summary>
        private void DoActivityProcessCheck()
        {
            if (activityUploadState != ActivityUploadState.Uploaded)
                return;

            if (activityProcessCheckClock.Now < ActivityProcessCheckInterval)
                return;
            
            activityUploadState = ActivityUploadState.Pending;
            screen.UpdateUploadInfo(activityUploadState);
        }

        /// <summary>
        /// The first non-empty id wins. Later values never overwrite it, but a null or empty value
        /// is stored while nothing better is known.
        /// </summary>
        private void TrySetActivityServerId(string serverId)
        {
            if (string.IsNullOrEmpty(activityServerId))
            {
                activityServerId = serverId;
            }
        }

        /// <summary>
        /// Returns early when there are no records. A route without a large thumbnail passes a null
        /// image URL to the composer. Nothing is uploaded if the composer returns no texture.
        /// </summary>
        public async Task TryTriggerPersonalRecordsSnapshot(IReadOnlyList<PersonalRecordItem> records, RouteOverview route)
        {
            if (records == null || records.Count == 0)
            {
                return;
            }
            
            var routeImageUrl = route?.Thumbnails?.Large?.ToString();
            Texture2D screenshot = await UitkScreensManager.Instance.InstantiateComposer<PersonalRecordComposer>()
                .CreateImage(routeImageUrl, records);

            if (screenshot != null)
            {
                await UploadPersonalRecords(screenshot);
            }
        }

        /// <summary>
        /// Tags the image with the current training session, then refreshes the snapshot list with
        /// focus mode off so the new image can appear.
        /// </summary>
        private async Task UploadPersonalRecords(Texture2D screenshot)
        {
            var image = SnapshotImageInfo.CreatePersonalRecordImage(screenshot, trainingSessionId);
            await snapshotManager.UploadAccomplishmentImage(image);
            screen.SetSnapshots(focusModeActive: false);
        }

        /// <summary>
        /// Updates the companion training-session state under the label "saveFtp". The change is
        /// skipped when the session has no summary FTP test to update.
        /// </summary>
        public void OnToggleFtp(bool saveFtp)
        {
            signalRAppStateProvider.ChangeTrainingSessionData(
                "saveFtp",
                (AppTrainingSessionData sessionData) =>
                {
                    if (sessionData?.Summary?.FtpTest != null)
                    {
                        sessionData.Summary.FtpTest.SaveFtp = saveFtp;
                    }
                });
        }

        public void OnSelectSnapshots(IEnumerable<string> snapshots)
        {
            signalRAppStateProvider?.UpdateSnapshotsSelection(snapshots);
        }

        public void EndCompAppTrainingSession()
        {
            signalRAppStateProvider?.EndTrainingSessionState();
        }

        /// <summary>
        /// Ignores messages for other activities. The state is always stored, but NotAnalyzed and
        /// Uploading leave both the screen and the server id untouched. An Uploaded message records
        /// the server id and updates the screen, and DoActivityProcessCheck later turns it into
        /// Pending.
        /// </summary>
        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            if (message == null) return;
            if (message.ActivityLocalId != ActivityLocalId) return;

            activityUploadState = message.State;

            switch (message.State)
            {
                case ActivityUploadState.NotAnalyzed:
                case ActivityUploadState.Uploading:
                    break;
                default:
                    TrySetActivityServerId(message.ActivityId);
                    screen.UpdateUploadInfo(activityUploadState);
                    break;
            }
        }

        /// <summary>
        /// Matches on the server id, so this can only apply after Init or an upload status message
        /// has supplied that id. It then marks the activity as Success.
        /// </summary>
        void IHandle<ActivityCreatedMessage>.Handle(ActivityCreatedMessage message)
        {
            if (message == null) return;
            if (message.ActivityId != activityServerId) return;

            activityUploadState = ActivityUploadState.Success;
            screen.UpdateUploadInfo(activityUploadState);
        }

        /// <summary>
        /// Closes the screen or toggles FTP saving when the companion app asks; any other action is
        /// ignored.
        /// </summary>
        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            switch (message.Action)
            {
                case CompAppIncomingActionType.CloseSummary:
                    screen.Close();
                    break;
                case CompAppIncomingActionType.ToggleSaveFtp:
                    screen.ToggleFtp();
                    break;
            }
        }

        /// <summary>
        /// Ignores this message type unless its action is SelectSnapshots.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppSelectSnapshots>>.Handle(CompAppActionMessage<CompAppSelectSnapshots> message)
        {
            if (message.Action != CompAppIncomingActionType.SelectSnapshots) return;

            screen.SelectSnapshots(message.Data.Snapshots);
        }
    }
}
