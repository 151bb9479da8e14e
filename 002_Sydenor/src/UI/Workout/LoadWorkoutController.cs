/*
 * Lets desktop users pick a workout file (.mrc, .erg or .zwo) in a file browser and hands its name
 * and text to a callback. OpenFilePicker shows the browser and starts a coroutine that waits for
 * it to close and calls onCancel if no file was picked. The browser calls Load with the chosen
 * path. Load skips files over 10 MiB and reports read errors through OnWorkoutFileLoadFailed.
 */
using System;
using System.Collections;
using System.IO;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using SimpleFileBrowser;
using UnityEngine;

namespace Sydenor.UI.Workout
{
    public class LoadWorkoutController : MonoBehaviourWithLog
    {
        private const string SydenorAppDataDirName = "Sydenor";
        private const string UserDirName = "User";

        private static readonly string[] SupportedExtensions = { ".mrc", ".erg", ".zwo" };
        private static readonly string[] ExcludedExtensions = { ".lnk", ".tmp", ".zip", ".rar", ".exe" };

        private FileBrowser browser;
        public static bool IsImportWorkoutSupported => Platform.IsDesktop;
        public Action<string, string> OnWorkoutFileLoad { get; set; }
        public Action OnWorkoutFileLoadFailed { get; set; }

        public void OpenFilePicker(Action onCancel = null)
        {
            // The browser instance and its static filters and quick links are set up only on first
            // use. Later opens only re-register the Load callback.
            if (browser == null)
            {
                browser = Instantiate(Resources.Load<FileBrowser>("SimpleFileBrowserCanvas"));
                browser.SetCallback(Load);
                var filter = new FileBrowser.Filter("Workouts", SupportedExtensions);
                FileBrowser.SetFilters(true, filter);
                FileBrowser.SetDefaultFilter(filter);
                FileBrowser.SetExcludedExtensions(ExcludedExtensions);
                FileBrowser.AddQuickLink(UserDirName, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), null);
                FileBrowser.AddQuickLink(SydenorAppDataDirName, Application.dataPath, null);
            }
            else
            {
                browser.SetCallback(Load);
            }

            browser.Show();
            // Polls every frame until the browser closes, because the selection is delivered only
            // through the callback.
            StartCoroutine(WaitForFileBrowserClose(onCancel));
        }

        public void CloseBrowser()
        {
            if (browser != null && FileBrowser.IsOpen)
            {
                browser.Hide();
                // Clearing the reference makes the next OpenFilePicker create a new browser
                // instance.
                browser = null;
            }
        }

        IEnumerator WaitForFileBrowserClose(Action onCancel = null)
        {
            while (FileBrowser.IsOpen)
            {
                yield return null;
            }

            if (!FileBrowser.Success)
            {
                // After a cancel, the reference is dropped so the next open builds a fresh
                // browser.
                browser = null;
                onCancel?.Invoke();
            }
        }

        void Load(string path)
        {
            // Unity's overloaded null check is true when this component has been destroyed, so a
            // late callback does nothing.
            if (this == null)
            {
                return;
            }

            var file = new FileInfo(path);
            // The limit is 10 * 1024 * 1024 = 10,485,760 bytes. Larger files are skipped without
            // calling either callback.
            if (file.Length > 10 * 1024 * 1024)
            {
                return;
            }

            try
            {
                var contents = File.ReadAllText(path);
                var fileName = Path.GetFileName(path);
                // Only the file name, not the full path, is passed along with the file's text.
                OnWorkoutFileLoad?.Invoke(fileName, contents);
            }
            catch (Exception e)
            {
                log.Warn("Failed to load workout file: {Err}", e.Message);
                OnWorkoutFileLoadFailed?.Invoke();
            }
        }
    }
}
