// Stand-in for SimpleFileBrowser (the app's fork with per-dialog callbacks): the dialog state, filters and quick links; it draws no dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public enum PickMode
        {
            Files,
            Folders,
            FilesAndFolders
        }

        public class Filter
        {
            public readonly string name;
            public readonly HashSet<string> extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = new HashSet<string>(extensions.Select(e => e.ToLowerInvariant()));
            }

            public bool Matches(string path) => extensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }

        private static FileBrowser instance;
        private static readonly List<Filter> filters = new List<Filter>();
        private static readonly HashSet<string> excludedExtensions = new HashSet<string>();
        private static readonly Dictionary<string, string> quickLinks = new Dictionary<string, string>();
        private static bool showAllFilesFilter = true;
        private static Filter defaultFilter;

        private Action<string> onSuccess;
        private Action onCancel;

        public static bool IsOpen { get; private set; }
        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public PickMode Mode { get; private set; }
        public bool AllowMultiSelection { get; private set; }
        public string CurrentPath { get; private set; }
        public string Title { get; private set; }
        public string SubmitButtonText { get; private set; }

        private static FileBrowser Instance => instance ? instance : instance = new GameObject("SimpleFileBrowser").AddComponent<FileBrowser>();

        /// <summary>
        /// initialFilename is ignored here, while SimpleFileBrowser puts it in the dialog's
        /// filename field.
        /// </summary>
        public static FileBrowser ShowLoadDialog(PickMode pickMode, bool allowMultiSelection = false, string initialPath = null,
            string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            var browser = Instance;
            browser.Mode = pickMode;
            browser.AllowMultiSelection = allowMultiSelection;
            browser.CurrentPath = initialPath;
            browser.Title = title;
            browser.SubmitButtonText = loadButtonText;
            browser.onSuccess = null;
            browser.onCancel = null;
            browser.Show();
            return browser;
        }

        public static void HideDialog(bool invokeCancelCallback = false)
        {
            if (instance) instance.Close(invokeCancelCallback);
        }

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
            FileBrowser.showAllFilesFilter = showAllFilesFilter;
            FileBrowser.filters.Clear();
            FileBrowser.filters.AddRange(filters);
        }

        public static void SetDefaultFilter(Filter filter) => defaultFilter = filter;

        public static void SetExcludedExtensions(params string[] extensions)
        {
            excludedExtensions.Clear();
            foreach (var e in extensions) excludedExtensions.Add(e.ToLowerInvariant());
        }

        /// <summary>
        /// The icon is ignored, while SimpleFileBrowser shows it on the quick link's button.
        /// </summary>
        public static bool AddQuickLink(string name, string path, Sprite icon = null)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path) || quickLinks.ContainsKey(name)) return false;
            quickLinks[name] = path;
            return true;
        }

        public void SetCallback(Action<string> onSuccess) => this.onSuccess = onSuccess;

        public void SetCancelCallback(Action onCancel) => this.onCancel = onCancel;

        /// <summary>
        /// Only resets the static result and marks the dialog open. SimpleFileBrowser opens its
        /// dialog window at this point, but this stub draws nothing, so the dialog ends only
        /// through Submit, Hide or HideDialog.
        /// </summary>
        public void Show()
        {
            instance = this;
            Success = false;
            Result = null;
            IsOpen = true;
        }

        public void Hide() => Close(false);

        // The dialog's submit: accepts a path the pick mode and filters allow, then closes.
        public bool Submit(string path)
        {
            var isFolder = Directory.Exists(path);
            if (!isFolder && !File.Exists(path)) return false;
            if (isFolder && Mode == PickMode.Files || !isFolder && Mode == PickMode.Folders) return false;
            if (!isFolder && (excludedExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()) ||
                              !showAllFilesFilter && filters.Count > 0 && !(defaultFilter ?? filters[0]).Matches(path)))
                return false;
            Success = true;
            Result = new[] { path };
            IsOpen = false;
            onSuccess?.Invoke(path);
            return true;
        }

        private void Close(bool invokeCancelCallback)
        {
            if (!IsOpen) return;
            IsOpen = false;
            Success = false;
            if (invokeCancelCallback) onCancel?.Invoke();
        }
    }
}
