// Stand-in for Vuplex 3D WebView: a plain web view that holds the page it is given and renders nothing (no browser engine here).
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public enum ProgressChangeType
    {
        Started,
        Updated,
        Finished,
        Failed
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }

        public ProgressChangeType Type { get; }
        public float Progress { get; }
    }

    public enum DragMode
    {
        DragToScroll,
        DragWithinPage,
        Disabled
    }

    public interface IWebView
    {
        string Url { get; }
        event EventHandler<EventArgs<string>> MessageEmitted;
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        void LoadUrl(string url);
        Task<string> ExecuteJavaScript(string javaScript);
        void SetRenderingEnabled(bool enabled);
        void SetDefaultBackgroundEnabled(bool enabled);
    }

    // Holds the URL and settings; a load has nothing to fetch and finishes at once.
    public class StandaloneWebView : IWebView
    {
        public static string CachePath { get; private set; }

        public static void SetCachePath(string absoluteFilePath) => CachePath = absoluteFilePath;

        public string Url { get; private set; }
        public bool RenderingEnabled { get; private set; } = true;
        public bool DefaultBackgroundEnabled { get; private set; } = true;

        public event EventHandler<EventArgs<string>> MessageEmitted;
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;

        public void LoadUrl(string url)
        {
            Url = url;
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Started, 0));
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Finished, 1));
        }

        public Task<string> ExecuteJavaScript(string javaScript) => Task.FromResult(string.Empty);

        public void SetRenderingEnabled(bool enabled) => RenderingEnabled = enabled;

        public void SetDefaultBackgroundEnabled(bool enabled) => DefaultBackgroundEnabled = enabled;
    }

    public interface ICookieManager
    {
        Task<bool> DeleteCookies(string url, string cookieName = null);
    }

    public static class Web
    {
        // No page is loaded here, so no cookie is ever stored and there is nothing to delete.
        private class StandaloneCookieManager : ICookieManager
        {
            public Task<bool> DeleteCookies(string url, string cookieName = null) => Task.FromResult(false);
        }

        public static bool StorageEnabled { get; private set; } = true;
        public static bool MobileUserAgent { get; private set; }
        public static ICookieManager CookieManager { get; } = new StandaloneCookieManager();

        public static void SetStorageEnabled(bool enabled) => StorageEnabled = enabled;

        public static void SetUserAgent(bool mobile) => MobileUserAgent = mobile;
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        public event EventHandler Initialized;

        public IWebView WebView { get; private set; }
        public DragMode DragMode { get; set; }
        public float ScrollingSensitivity { get; set; }
        public bool LogConsoleMessages { get; set; }
        public bool RemoteDebuggingEnabled { get; set; }

        public static CanvasWebViewPrefab Instantiate() =>
            new GameObject("CanvasWebViewPrefab", typeof(RectTransform)).AddComponent<CanvasWebViewPrefab>();

        public void Destroy() => UnityEngine.Object.Destroy(gameObject);

        // The web view is made on the first frame, as the real prefab initializes after it is instantiated.
        private void Start()
        {
            WebView = new StandaloneWebView();
            Initialized?.Invoke(this, EventArgs.Empty);
        }
    }
}
