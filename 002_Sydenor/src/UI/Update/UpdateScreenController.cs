/*
 * Drives the update screen from AppVersionManager. Start passes in the changelog and latest
 * version, and Update pushes the download status each frame. UpdateAction starts the update either
 * inside the app or through the update URL.
 */
using System;

using PeldaRia.Utils.Clocks;

using PeldaRia.Utils.Threading;

using Caliburn.Micro;

using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;

using Sydenor.Backend.Updater;

namespace Sydenor.UI.Update
{
    public class UpdateScreenController : AppScreenController
    {
        private AppVersionManager updater;
        private UpdateScreen screen;

        private TimeSpan updateProgressTimestamp;

        protected override void Awake()
        {
            base.Awake();

            updater = IoC.Get<AppVersionManager>();
            SetCrashHandlerScreenName("update");
            screen = GetScreen<UpdateScreen>();
        }

        protected override void Start()
        {
            base.Start();

            screen.Set(updater.UpdateInfo.Description, updater.UpdateInfo.LatestVersion);
        }

        private void Update()
        {
            screen.ShowStatus(updater.InstallerDownloadStatus);

            // Progress is sent at most once per 0.2 seconds, only while downloading and once the
            // full size is known.
            if (updater.InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress && updater.InstallerFullFileSize > 0L
                && Clock.SecondsSince(updateProgressTimestamp) > 0.2)
            {
                screen.UpdateProgress(updater.InstallerDownloadedSize, updater.InstallerFullFileSize);
                updateProgressTimestamp = Clock.Now;
            }
        }

        public void UpdateAction()
        {
            // Without update info the button does nothing.
            if (updater.UpdateInfo == null)
            {
                return;
            }

            // A CDN installation is handled by UpdateApp; otherwise the update URL is opened.
            if (updater.UpdateInfo.CdnInstallation)
            {
                updater.UpdateApp();
            }
            else
            {
                UIUtils.OpenUrl(updater.UpdateInfo.Url);
            }
        }
    }
}
