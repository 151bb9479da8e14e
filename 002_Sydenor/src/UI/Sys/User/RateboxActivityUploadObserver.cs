/*
 * Triggers a rating-box availability check once the upload of the activity shown on a summary
 * screen has finished. Screen-change messages record the local activity id of the
 * ActivitySummaryScreen that becomes top. Upload status messages for that same id with state
 * Success or Uploaded fire the check and reset the id. Subscription starts in the constructor and
 * ends only in Dispose, so every instance must be disposed.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Ratebox;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.ActivitySummary;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Sys.User
{
    public class RateboxActivityUploadObserver : IHandle<TopScreenChanged>, IHandle<ActivityUploadStatusMessage>, IDisposable
    {
        private readonly IEventAggregator messenger;
        private readonly RateboxManager rateboxManager;

        /// <summary>
        /// Guid.Empty means no activity is watched; a later top screen that is not a summary screen
        /// leaves the last id in place.
        /// </summary>
        private Guid currentLocalActivityId;


        public RateboxActivityUploadObserver(IEventAggregator messenger, RateboxManager rateboxManager)
        {
            this.messenger = messenger;
            this.rateboxManager = rateboxManager;

            messenger.Subscribe(this);
        }


        public void Handle(TopScreenChanged message)
        {
            var activitySummaryScreen = message.Screen as ActivitySummaryScreen;
            if (activitySummaryScreen != null)
            {
                currentLocalActivityId = activitySummaryScreen.Controller.ActivityLocalId;
            }
        }

        public void Handle(ActivityUploadStatusMessage message)
        {
            if (currentLocalActivityId == Guid.Empty)
            {
                return;
            }

            if (message.ActivityLocalId != currentLocalActivityId)
            {
                return;
            }

            if (message.State == ActivityUploadState.Success
                || message.State == ActivityUploadState.Uploaded)
            {
                // Started without awaiting, so the message handler returns at once.
                rateboxManager.CheckForAvailabilityAsync()
                    .AsyncCall();

                // Resetting the id makes the check run once per viewed activity, even if further
                // success messages for it arrive.
                currentLocalActivityId = Guid.Empty;
            }
        }

        public void Dispose()
        {
            messenger.Unsubscribe(this);
        }
    }
}
