/*
 * Shows a folder picker from SimpleFileBrowser as an overlay screen and reports the chosen folder
 * to a caller. Awake resolves the settings manager from IoC, so it has to run before
 * ShowFileBrowser is called. ShowFileBrowser opens the dialog and hands the callback either the
 * picked path or null on cancel. Close hides the dialog together with the screen.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Caliburn.Micro;
using PeldaRia.Utils;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Settings
{
    public class FolderSelectionScreen : UitkScreen
    {
        private IUserSettingsManager userSettingsManager;

        public override string AnalyticName => "folder-selection";

        public override void OnEscape()
        {
            Close();
        }

        protected override void Awake()
        {
            base.Awake();
            this.userSettingsManager = IoC.Get<IUserSettingsManager>();
            IsOverlayScreen = true;
        }

        public override void Close()
        {
            // Hide the browser dialog first so it doesn't stay on screen after this overlay is
            // gone.
            FileBrowser.HideDialog();
            base.Close();
        }

        public void ShowFileBrowser(Action<string> callback)
        {
            try
            {
                var localSettings = this.userSettingsManager.GetLocalSettings();
                var initialPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var downloadsFolder = localSettings.DownloadsFolder;
                // The saved downloads folder is only used as the start location if it still
                // exists; otherwise the picker starts on the desktop.
                if (Directory.Exists(downloadsFolder))
                {
                    initialPath = downloadsFolder;
                }

                var fileBrowser = FileBrowser.ShowLoadDialog(FileBrowser.PickMode.Folders, false, initialPath: initialPath, title: I18n.Get("SettingsDownloadsFileBrowserTitle"), loadButtonText: I18n.Get("SettingsDownloadsFileBrowserButton"));
                fileBrowser.SetCallback((string path) => { callback?.Invoke(path); });
                // A cancel passes null, so callers must treat null as "nothing chosen".
                fileBrowser.SetCancelCallback(() => callback?.Invoke(null));
                FileBrowser.AddQuickLink("User", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                FileBrowser.AddQuickLink("Desktop", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            }
            catch (Exception ex)
            {
                // The dialog is hidden before rethrowing, so the caller only has to clean up its
                // own screen.
                FileBrowser.HideDialog();
                Log.Error(ex, "ShowFileBrowser failed. Message: {0}", ex.Message);
                throw;
            }
        }
    }
}
