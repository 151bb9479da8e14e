/*
 * Hosts an embedded Vuplex canvas web view inside a UI image rect. Init stores a start URL, an
 * optional script and a cookie flag. Once the browser initializes, OnBrowserReady hooks load
 * progress and page messages, optionally clears the host's cookies, loads the URL, sets IsReady
 * and raises BrowserReady. Load progress past one half on a newly assigned URL raises
 * LoadingStarted, and full progress runs the init script and then OnUrlLoaded. Pages call into C#
 * by emitting JSON messages that name a function registered with RegisterFunction. C# calls into
 * pages through CallFunction builders, which run scripts via ExecuteJavaScriptAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Sydenor.Backend.Settings;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.UI;
using Vuplex.WebView;

namespace Sydenor.UI.Common.WebBrowser {
    public class WebView : UIRawImage, IWebView {

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        // Events

        private WeakEvent<EventHandler> beforeDestroy;

        public event EventHandler BeforeDestroy {
            add { beforeDestroy += value; }
            remove { beforeDestroy -= value; }
        }

        private WeakEvent<EventHandler> browserReady;

        public event EventHandler BrowserReady {
            add { browserReady += value; }
            remove { browserReady -= value; }
        }

        private WeakEvent<EventHandler> loadingStarted;

        public event EventHandler LoadingStarted {
            add { loadingStarted += value; }
            remove { loadingStarted -= value; }
        }

        // Subject variables

        private readonly Dictionary<string, Action<string[]>> registeredFncCallbacks = new Dictionary<string, Action<string[]>>();
        /// <summary>
        /// Entries are keyed by the CallbackId a page sends. Because RegisterFunction uses Add,
        /// registering the same name twice throws.
        /// </summary>
        private IBuildConfig buildConfig;

        private string initUrl;
        private string initScript;
        private bool clearCookies;

        /// <summary>
        /// Set when a URL is assigned and cleared once load progress first passes 0.5, so
        /// LoadingStarted fires at most once per assignment.
        /// </summary>
        private bool urlNotLoadedYet;

        // Properties

        protected CanvasWebViewPrefab Browser { get; private set; }

        public string Url {
            get => Browser.WebView.Url;
            set {
                Browser.WebView.LoadUrl(value);
                urlNotLoadedYet = true;
            }
        }

        public bool IsReady { get; private set; }

        public bool EnableInput {
            get => Browser.ClickingEnabled;
            set => Browser.ClickingEnabled = value;
        }

        // Public methods

        public void Init(string url, string initJScript = null, bool clearHostCookies = false) {
            // OnBrowserReady reads these values only once, so Init must be called before the
            // browser raises Initialized.
            initUrl = url;
            initScript = initJScript;
            clearCookies = clearHostCookies;
        }

        // ReSharper disable once CommentTypo
        /// <summary>
        ///     Registers new callback function that can be called from web view system.
        ///     Method has all function parameters as string array method parameter.
        /// </summary>
        /// <param name="fncName">Window function name.</param>
        /// <param name="callback">Callback function.</param>
        public void RegisterFunction(string fncName, Action<string[]> callback) {
            registeredFncCallbacks.Add(fncName, callback);
        }

        public void SetupRendering(bool enable) {
            Browser.WebView.SetRenderingEnabled(enable);
        }

        public JsFunctionCallerBuilder CallFunction(string fncName) {
            return new JsFunctionCallerBuilder(fncName, this);
        }

        /// <summary>
        /// Script errors are logged and turned into an empty string, so a JsFunctionCallerBuilder
        /// sees a successful empty result rather than a fault.
        /// </summary>
        public async System.Threading.Tasks.Task<string> ExecuteJavaScriptAsync(string js) {
            try {
                return await Browser.WebView.ExecuteJavaScript(js);
            } catch (Exception ex) {
                Log.Warn(ex, "JavaScript execution failed: {Message}", ex.Message);
                return string.Empty;
            }
        }

        public static void WebBrowserSetup() {
            // Browser storage is cached in a BrowserStorage folder under the app data directory.
            StandaloneWebView.SetCachePath(Path.Combine(AppConfig.DataDir, "BrowserStorage"));
            Web.SetStorageEnabled(true);
            Web.SetUserAgent(false);
        }

        // Private methods
        // Event Handlers

        private void OnInitialized(object sender, EventArgs e) {
            // Unsubscribing first makes the ready work run only once.
            Browser.Initialized -= OnInitialized;
            OnBrowserReady();
        }

        protected virtual void OnUrlLoaded(Uri loadedUrl) {
        }

        protected virtual void OnBrowserReady() {
            Browser.WebView.SetDefaultBackgroundEnabled(false);
            InitBrowserListeners();
            if (!string.IsNullOrEmpty(initUrl)) {
                if (clearCookies) {
                    ClearHostCookies(initUrl);
                }

                // Assigning Url both loads the page and arms the LoadingStarted check.
                Url = initUrl;
            }

            IsReady = true;
            browserReady.SafeInvoke(new object[] { this, EventArgs.Empty }, Log);
        }

        // overrides

        protected override void Initialize() {
            IsReady = false;
            base.Initialize();
            buildConfig = Caliburn.Micro.IoC.Get<IBuildConfig>();
            Browser = CanvasWebViewPrefab.Instantiate();
            Browser.Initialized += OnInitialized;
            Browser.DragMode = DragMode.DragWithinPage;
            // Scrolling sensitivity is 60 on Windows and 30 on every other platform.
            Browser.ScrollingSensitivity = Platform.IsWindows ? 60 : 30;
            var t = Browser.transform;
            t.parent = transform;
            // Console logging and remote debugging are turned on only in debug builds.
            if (buildConfig.IsDebug) {
                Browser.LogConsoleMessages = true;
                Browser.RemoteDebuggingEnabled = true;
            }

            // Zeroing the offsets and position makes the browser's edges match its anchors, at
            // unit scale.
            if (t is UnityEngine.RectTransform rectT) {
                rectT.anchoredPosition3D = UnityEngine.Vector3.zero;
                rectT.offsetMin = UnityEngine.Vector2.zero;
                rectT.offsetMax = UnityEngine.Vector2.zero;
                rectT.localScale = UnityEngine.Vector3.one;
            }
        }

        protected override void OnDestroy() {
            beforeDestroy.SafeInvoke(new object[] { this, EventArgs.Empty }, log);
            registeredFncCallbacks.Clear();
            Browser.Initialized -= OnInitialized;
            // Listeners are attached only in OnBrowserReady, so WebView is checked before they are
            // detached.
            if (Browser.WebView != null) {
                Browser.WebView.MessageEmitted -= WebViewOnMessageEmitted;
                Browser.WebView.LoadProgressChanged -= WebViewOnLoadProgressChanged;
            }

            Browser.Destroy();
            base.OnDestroy();
        }

        // Private Methods

        private void InitBrowserListeners() {
            // Removing each handler before adding it keeps it attached only once, even if this
            // method runs again.
            Browser.WebView.LoadProgressChanged -= WebViewOnLoadProgressChanged;
            Browser.WebView.LoadProgressChanged += WebViewOnLoadProgressChanged;

            Browser.WebView.MessageEmitted -= WebViewOnMessageEmitted;
            Browser.WebView.MessageEmitted += WebViewOnMessageEmitted;
        }

        private void WebViewOnMessageEmitted(object sender, EventArgs<string> e) {
            // Empty messages are ignored, and messages whose CallbackId is not registered are
            // dropped.
            if (e == null || string.IsNullOrEmpty(e.Value)) return;
            FunctionRegisteredCallbackData data =
                JsonUtils.ToObject<FunctionRegisteredCallbackData>(e.Value);
            if (!registeredFncCallbacks.ContainsKey(data.CallbackId)) return;

            try {
                registeredFncCallbacks[data.CallbackId]
                    .Invoke(data.CalledParams);
            } catch (Exception ex) {
                Log.Warn(ex, "Registered fnc callback failed: {Message}", ex.Message);
            }
        }

        private void WebViewOnLoadProgressChanged(object sender, ProgressChangedEventArgs e) {
            // For example, a progress of 0.6 after assigning Url raises LoadingStarted; later
            // events find the flag already cleared.
            if (e.Progress > 0.5 && urlNotLoadedYet) {
                urlNotLoadedYet = false;
                loadingStarted.SafeInvoke(new object[] { this, EventArgs.Empty }, Log);
            }

            // Every complete load, not just the first, runs the init script and OnUrlLoaded.
            if (e.Progress < 1) return;
            ExecuteInitScript();
            OnBrowserLoaded(Browser.WebView.Url);
        }

        private void OnBrowserLoaded(string url) {
            // An unparsable URL skips OnUrlLoaded rather than throwing.
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri loadedUrl)) {
                OnUrlLoaded(loadedUrl);
            }
        }

        private static async void ClearHostCookies(string url) {
            var uri = new Uri(url);
            // Cookies are deleted first for the host name and then for the full URL.
            await Web.CookieManager.DeleteCookies(uri.Host);
            await Web.CookieManager.DeleteCookies(url);
        }

        private void ExecuteInitScript() {
            if (!string.IsNullOrEmpty(initScript)) {
                Browser.WebView.ExecuteJavaScript(initScript);
            }
        }
    }
}
