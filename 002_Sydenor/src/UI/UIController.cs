/*
 * Acts as the root UI component: Awake resolves services from the IoC container, subscribes this
 * object to the event aggregator, and hooks low-memory and deep-link events. Start builds the
 * ScreenStack, registers global command processors, creates the child controllers and then routes
 * to a startup screen. NavigateToStartupScreen makes the routing decision: the login screen when
 * there is no usable user, a mandatory-data waiting screen that calls back into it, and otherwise
 * the dashboard. Logout unsets the user and re-enters that routing, and several messages lead to
 * it. Update availability is shown as a toast whose button leads to OpenUpdateScreenOrStore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Basic;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Api;
using Sydenor.Backend.Common.Messages;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event.ServerTimeSynchronization;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.FeatureFlags.Messages;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Logging;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.Marketing.Command;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.WaitingIndicator.Command;
using Sydenor.UI.MandatoryLoadingScreen;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.Sys.Debug.AdminDebugView;
using Sydenor.UI.Sys.Debug.DebugBar;
using Sydenor.UI.Sys.GraphicQuality;
using Sydenor.UI.Sys.Sounds;
using Sydenor.UI.Sys.StateMachine;
using Sydenor.UI.Sys.User;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.UI.Training;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.Update;
using PeldaRia.Analytics;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using CancellationToken = System.Threading.CancellationToken;
using Object = UnityEngine.Object;

namespace Sydenor.UI
{
    /// <summary>
    /// Reacts to each message type listed here through explicit IHandle implementations, after
    /// Awake subscribes this object with SubscribeBeginOnUIThread.
    /// </summary>
    public class UIController : MonoBehaviourWithLog,
        IHandle<ApiForceLogoutMessage>,
        IHandle<UIScaleChangedMessage>,
        IHandle<UpdateAvailableMessage>,
        IHandle<UpdateRequiredMessage>,
        IHandle<ServerTimeSynchronizedMessage>,
        IHandle<TopScreenChanged>,
        IHandle<SelectedLanguageChangedMessage>,
        IHandle<UserManagerDataClearedMessage>,
        IHandle<FeatureFlagChangedMessage>
    {
        private IEventAggregator messenger;
        private ILoginManager loginManager;
        private AppSettingsManager appSettingsManager;
        private RouteVideoManager routeVideoManager;
        private ILoggingManager loggingManager;
        private RefreshManager refreshManager;
        private UserContainer userContainer;
        private ILowMemoryEventDataCollector lowMemoryEventDataCollector;
        private DeepLinkProcessor deepLinkProcessor;
        private ISydenorAnalyticDataRegistration analyticDataRegistration;
        private IAppStateMachine stateMachine;
        private IFeatureFlagManager featureFlagManager;
        private AppVersionManager updater;
        
        public ToastController ToastController { get; private set; }
        /// <summary>
        /// Assigned near the end of Awake, so it stays null until this component has woken.
        /// </summary>
        public static UIController Instance { get; private set; }

        public IAppCommandDispatcher AppCommandDispatcher { get; private set; }
        public ScreenStack ScreenStack { get; private set; }
        /// <summary>
        /// Returns the same object as ScreenStack.
        /// </summary>
        public ScreenStack ScreensController => ScreenStack;
        public IBuildConfig BuildConfig { get; private set; }
        
        public GraphicsQualityController GraphicsQualityController { get; private set; }

        
        /// <summary>
        /// Static, so every instance shares it. ShowMandatoryDataWaiting resets it to false, which
        /// means a forced waiting screen is shown once rather than on every navigation.
        /// </summary>
        private static bool
            forceShowMandatoryLoading =
                AppConfig.ForceShowMandatoryLoading;

        void Awake()
        {
            loginManager = IoC.Get<ILoginManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            routeVideoManager = IoC.Get<RouteVideoManager>();
            messenger = IoC.Get<IEventAggregator>();
            updater = IoC.Get<AppVersionManager>();
            loggingManager = IoC.Get<ILoggingManager>();
            refreshManager = IoC.Get<RefreshManager>();
            userContainer = IoC.Get<UserContainer>();
            BuildConfig = IoC.Get<IBuildConfig>();
            deepLinkProcessor = IoC.Get<DeepLinkProcessor>();
            // Assigned here although the field is declared further down. It is read with a
            // null-conditional when an external deep link arrives.
            platformMethods = IoC.Get<PlatformMethods>();
            // Created directly rather than taken from the container. It is used only by the
            // Application.lowMemory hook below.
            lowMemoryEventDataCollector = new BasicLowMemoryEventDataCollector();
            analyticDataRegistration =IoC.Get<ISydenorAnalyticDataRegistration>();
            stateMachine = IoC.Get<IAppStateMachine>();
            featureFlagManager = IoC.Get<IFeatureFlagManager>();

            gameObject.AddComponent<InputController>();
            AppCommandDispatcher = IoC.Get<IAppCommandDispatcher>();

            
            // Sends the app-start analytics event without waiting for it, so Awake continues at
            // once.
            IoC.Get<IAnalyticEventManager>().CreateAppStartEvent().SendAsync().AsyncCall();
            messenger.SubscribeBeginOnUIThread(this);
            
            // Unsubscribed nowhere here, so the handler stays attached to the processor for as
            // long as the processor lives.
            deepLinkProcessor.ExternalDeepLinkReceived += DeepLinkProcessorOnExternalDeepLinkReceived;

            // Keeps the current editor platform type unless AppConfig supplies one.
            UIScreen.EditorPlatformType = AppConfig.EditorPlatformType ?? UIScreen.EditorPlatformType;
            
            InitLowMemoryWarnings();

            Instance = this;
            
            GraphicsQualityController = gameObject.AddComponent<GraphicsQualityController>();
        }

        /// <summary>
        /// The order of these steps matters. The ScreenStack must exist before UserUIController is
        /// built and before NavigateToStartupScreen pushes screens, and the command processors are
        /// registered before any screen can dispatch commands.
        /// </summary>
        void Start()
        {
            refreshManager.Start();
            LogSomeInfo();
            // Stops the device screen from dimming or sleeping while the app runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // These delegates look up the settings manager on each call instead of capturing it.
            // If the container returns no manager, they yield null.
            Scaler.LocalUserSettings += () => IoC.Get<IUserSettingsManager>()?.GetLocalSettings();
            Scaler.RemoteUserSettings += () => IoC.Get<IUserSettingsManager>()?.GetRemoteSettings();
            
            // Runs after both delegates are attached, so the scaling can read the local and remote
            // user settings.
            Scaler.ReloadScaling();
            ScreenStack = new ScreenStack(transform);

            RegisterGlobalCommandProcessors();
            userUIController = new UserUIController(ScreenStack, AppCommandDispatcher, userContainer, BuildConfig,
                updater, messenger);
            ToastController = AddController<ToastController>("ToastController");

            // The debug bar is looked up by name and moved to the last sibling so it draws above
            // its siblings. This happens only in debug builds with the config flag set.
            if (BuildConfig.IsDebug && AppConfig.ShowDebugBar)
            {
                GameObject debugbar = GameObject.Find("DebugBar");
                debugbar.transform.SetAsLastSibling();
                debugbar.GetComponent<DebugBar>().Init();
            }

            AddController<TileRecyclingFactory>("Tile Recycling Factory");

            // Creates a child object for the sound controller and sets its enabled state once from
            // the saved app settings.
            new GameObject("Sounds") { transform = { parent = transform } }.AddComponent<SoundsController>()
                .SoundsEnabled = appSettingsManager.Load().SoundsEnabled;

            Fonts.InitFallbackFonts();

            // Runs last among the UI setup steps, because the startup screens depend on the stack,
            // the controllers and the toast controller created above.
            NavigateToStartupScreen();
            
            // Starts an update check with no cancellation and does not wait for it.
            updater.CheckForUpdateAsync(CancellationToken.None).AsyncCall();
        }

        /// <summary>
        /// Unsubscribes first, so no message handler runs against the user controller after it has
        /// been disposed.
        /// </summary>
        private void OnDestroy()
        {
            messenger.Unsubscribe(this);
            userUIController.Dispose();
            RenderedRiderModelView.DestroySharedInstanceImmediate();
        }

        /// <summary>
        /// Passes !focused, so losing focus reports true, the same polarity that OnApplicationPause
        /// uses for pause.
        /// </summary>
        protected virtual void OnApplicationFocus(bool focused)
        {
            analyticDataRegistration.UserSessionActivityChanged(!focused);
            messenger.PublishOnCurrentThread(new ApplicationFocusChangedMessage(focused));
        }

        void OnApplicationPause(bool pause)
        {
            analyticDataRegistration.UserSessionActivityChanged(pause);
            messenger.PublishOnCurrentThread(new ApplicationPausedMessage(pause));
            
            userUIController.OnApplicationPause(pause);

            OnApplicationPauseTvOs(pause);
        }

        /// <summary>
        /// Checks, in this order: no user leads to login; an unconfigured container leads to login;
        /// missing mandatory data, or the static force flag, leads to the waiting screen; otherwise
        /// the dashboard is shown. For example, a logged user whose mandatory data is not ready
        /// ends at the waiting screen, and its callback reruns these checks.
        /// </summary>
        internal void NavigateToStartupScreen()
        {
            var user = GetLoggedUser();
            if (user == null)
            {
                // The handling of a previous app crash runs only on the path where no user is
                // logged in.
                loggingManager.HandlePreviousAppCrash();
                ShowLogin();
                return;
            }

            if (!userContainer.IsConfigured)
            {
                log.Warn($"{{{nameof(UserContainer)}}} is not configured properly. Returning to login screen..",
                    nameof(UserContainer));
                ShowLogin();
                return;
            }

            // The user is set before the mandatory-data check, so it is also in place while the
            // waiting screen is shown.
            userUIController.TrySetUser(user);

            if (!userContainer.MandatoryDataReady || forceShowMandatoryLoading)
            {
                ShowMandatoryDataWaiting();
                return;
            }
                
            GraphicsQualityController.OnUserLoggedIn();

            // On tvOS the 60 fps mode follows the feature flag. It defaults to off when the flag
            // is missing.
            if (Platform.IsTvOs)
            {
                var data = featureFlagManager.GetBool(FeatureFlag.AppleTV60Fps, defaultValue: false);
                GraphicsQualityController.Set60FpsForAppleTV(data);
            }
            
            // Creates an empty child object named VirtualGearController. This code attaches no
            // component to it.
            new GameObject
            {
                transform = { parent = transform },
                name = "VirtualGearController"
            };

            ShowDashboard();
            
            userUIController.ShowStartupDashboardViews();
            
            // Does nothing when a debug view already exists or when dev settings are not allowed.
            ShowAdminDebugView(user);
        }

        private void RegisterGlobalCommandProcessors()
        {
            AppCommandDispatcher.Register(new UIControllerCommandProcessor(this));
            AppCommandDispatcher.Register(new ToggleDialogCommandProcessor());
            AppCommandDispatcher.Register(new ToggleMarketingDialogCommandProcessor(AppCommandDispatcher));
            AppCommandDispatcher.Register(new ToggleWaitingIndicatorCommandProcessor());
        }

        /// <summary>
        /// Lets other code reach logout and startup navigation through the command dispatcher
        /// instead of holding a reference to this controller.
        /// </summary>
        private class UIControllerCommandProcessor : AppCommandProcessorBase<UICommand>
        {
            private readonly UIController controller;

            public UIControllerCommandProcessor(UIController controller)
            {
                this.controller = controller;
            }

            /// <summary>
            /// Any other UICommand subtype reaches no case and is ignored.
            /// </summary>
            public override void Process(UICommand command)
            {
                switch (command)
                {
                    case LogoutCommand:
                        controller.Logout();
                        break;
                    case NavigateToStartUpScreenCommand:
                        controller.NavigateToStartupScreen();
                        break;
                }
            }
        }

        /// <summary>
        /// Training is closed before the login manager logs out. The user is unset before routing,
        /// so NavigateToStartupScreen normally lands on the login screen. The admin debug view is
        /// removed after that routing.
        /// </summary>
        internal void Logout()
        {
            CloseTrainingOnLogout();
            loginManager.Logout();
            userUIController.UnsetUser();
            NavigateToStartupScreen();
            
            HideAdminDebugView();
        }
        
        public void HideUpdaterToastNotification()
        {
            updateNotification?.Hide();
        }

        /// <summary>
        /// Holds the latest update toast so that HideUpdaterToastNotification and
        /// OpenUpdateScreenOrStore can hide it. It is null when no toast is pending.
        /// </summary>
        private Toast updateNotification = null;


        private IUserProfile GetLoggedUser()
        {
            return IoC.Get<IUserProfileManager>().GetUser();
        }

        private void ShowMandatoryDataWaiting()
        {
            // Clearing the static flag here keeps the waiting screen's callback, which reruns the
            // routing, from forcing the waiting screen again.
            forceShowMandatoryLoading = false;
            var uiScreen =
                UIScreen.CreateScreen<MandatoryDataWaitingScreen, MandatoryDataWaitingScreenWithNavigation,
                    MandatoryDataWaitingScreen, MandatoryDataWaitingScreenWithNavigation>();

            // The success flag is ignored. Routing simply reruns, and it shows the waiting screen
            // again while mandatory data is still not ready.
            uiScreen.ScreenController.MandatoryDataRetrieved = delegate(bool success) { NavigateToStartupScreen(); };
            ScreenStack.Push(uiScreen);
        }

        private void ShowDashboard()
        {
            ShowStartUpScreen(new DashboardScreenAddress(DashboardScreenTab.HomeTab));
        }

        private void ShowAdminDebugView(IUserProfile user)
        {
            if (user == null) return;
            // Inactive children are included in the check, so a hidden debug view still prevents a
            // second one from being added.
            if (GetComponentInChildren<AdminDebugViewController>(includeInactive: true) != null) return;

            if (featureFlagManager.CanShowDevSettings())
            {
                var adminDebugView = AddController<AdminDebugViewController>("AdminDebugView");
                // Layer 5 is Unity's built-in UI layer.
                adminDebugView.gameObject.layer = 5;
                
                // The view gets its own overlay canvas with a dedicated sort order, plus a
                // raycaster, so it draws and receives clicks independently of the screen stack.
                var debugViewCanvas = adminDebugView.gameObject.AddComponent<Canvas>();
                debugViewCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                debugViewCanvas.sortingOrder = ScreenOrder.AdminDebugView;
                adminDebugView.gameObject.AddComponent<GraphicRaycaster>();
            }
        }

        private void HideAdminDebugView()
        {
            var debugView = GetComponentInChildren<AdminDebugViewController>(includeInactive: true);
            if (debugView != null)
            {
                Destroy(debugView.gameObject);
            }
        }

        /// <summary>
        /// Hides and drops the pending toast first. With no update info it stops there. A CDN
        /// installation starts the in-app update and pushes the update screen, and any other
        /// installation opens the update URL externally.
        /// </summary>
        public void OpenUpdateScreenOrStore()
        {
            updateNotification?.Hide();
            updateNotification = null;

            var updateInfo = updater.UpdateInfo;
            if (updateInfo == null)
            {
                return;
            }

            if (updateInfo.CdnInstallation)
            {
                updater.UpdateApp();
                ScreenStack.Push(UIRect.Create<UpdateScreen>());
            }
            else
            {
                UIUtils.OpenUrl(updateInfo.Url);
            }
        }

        private void ShowLogin()
        {

            ShowStartUpScreen(new BasicScreenAddress(ScreenType.Login));
        }

        /// <summary>
        /// Clearing and then pushing leaves the address as the only screen. Asset unloading waits a
        /// frame because Unity destroys objects at the end of the current frame, so the cleared
        /// screens' assets are only unused after that. The view is also forced to full screen.
        /// </summary>
        private void ShowStartUpScreen(IScreenAddress address)
        {
            ScreenStack.Clear();
            ScreenStack.Push(address);
            StartCoroutine(UnloadUnusedAssetsInNextFrame());

            GraphicsQualityController.ForceFullScreen(true);
        }

        private void InitLowMemoryWarnings()
        {
            // Two hooks are installed: the LowMemoryWarning event frees unused assets, and
            // Application.lowMemory sends the collected low-memory analytics data.
            LowMemoryWarning.lowMemory += () => { Resources.UnloadUnusedAssets(); };
            Application.lowMemory += () => { lowMemoryEventDataCollector.WithCollectedData().Send(); };
        }

        /// <summary>
        /// Any exception is only logged as a warning, so a failing training cleanup cannot stop the
        /// logout.
        /// </summary>
        private void CloseTrainingOnLogout()
        {
            try
            {
                var trainingController = FindObjectOfType<BaseTrainingScreenController>(includeInactive: true);
                if (trainingController != null)
                {
                    log.Info("Training cleanup because of user's logout.");
                    trainingController.FinishTraining();
                    trainingController.Close();
                }
            }
            catch (Exception e)
            {
                log.Warn($"Training cleanup because of user's logout failed: {e.Message}");
            }
        }

        /// <summary>
        /// Skipped in the editor. Any failure while querying disk or device info is swallowed,
        /// because this logging is informational.
        /// </summary>
        private void LogSomeInfo()
        {
            if (BuildConfig.IsEditor)
            {
                return;
            }

            try
            {
                var freeSpace = Units.FormatMemory(FilesystemUtils.GetFreeSpace(AppConfig.DataDir));
                log.Info("Available disk space data dir ({DataDir}): {FreeSpace}", AppConfig.DataDir, freeSpace);

                freeSpace = Units.FormatMemory(FilesystemUtils.GetFreeSpace(AppConfig.LargeDataDir));
                log.Info("Available disk space large data dir ({LargeDataDir}): {FreeSpace}", AppConfig.LargeDataDir, freeSpace);

                log.Info("GraphicsDeviceType: {GraphicsDeviceType}", SystemInfo.graphicsDeviceType);

                log.Info("VRAM: {GraphicsMemorySize}, CPUs: {CpuCount}, shaderLevel: {ShaderLevel}",
                    SystemInfo.graphicsMemorySize, SystemInfo.processorCount, SystemInfo.graphicsShaderLevel);

                log.Info("Device model: {DeviceModel}", SystemInfo.deviceModel);
            }
            catch (Exception)
            {
                //ignored
            }
        }

        /// <summary>
        /// Creates a named child with a RectTransform stretched over the whole parent. The anchors
        /// span 0 to 1 and the size delta is zero, so it fills the parent with no offset. The
        /// requested component is then added and returned.
        /// </summary>
        private T AddController<T>(string name) where T : Component
        {
            var controller = new GameObject(name) { transform = { parent = transform, localScale = Vector3.one } };
            var rt = controller.AddComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0f, 0f);
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.sizeDelta = new Vector2(0, 0f);
            return controller.AddComponent<T>();
        }

        void IHandle<ApiForceLogoutMessage>.Handle(ApiForceLogoutMessage message)
        {
            // Forced logouts are ignored entirely while a training is running.
            if(stateMachine.GetCurrentState() == AppState.InTraining) return;
            
            // An invalid client logs out and clears remember-me for the message's uid, whatever
            // user is logged in. Any other forced logout applies only when the uid matches the
            // logged user.
            if (message.InvalidClient)
            {
                UnityEngine.Analytics.Analytics.CustomEvent("NotSupportedClient");
                loginManager.RemoveRememberMe(message.FirebaseUid);
                Logout();

                new Toast(I18n.Other.Get("loginInvalidAppVersion"), ToastStyle.Error).Show();
            }
            else
            {
                UnityEngine.Analytics.Analytics.CustomEvent("ApiLogout");
                if (loginManager.LoggedUserFirebaseUid != message.FirebaseUid) return;
                
                Logout();

                new Toast(I18n.Other.Get("apiForceLogout"), ToastStyle.Error).Show();
            }
        }

        void IHandle<UIScaleChangedMessage>.Handle(UIScaleChangedMessage message)
        {
            ScreenStack.ScalingSettingsChanged();
        }

        void IHandle<UpdateAvailableMessage>.Handle(UpdateAvailableMessage message)
        {
            // No update toast is shown while a training screen is on top.
            if (ScreenStack.TopScreen is TrainingScreen)
            {
                return;
            }
            
            updateNotification = new Toast(
            I18n.General.Get("updateAvailableMessage") + $" ({message.UpdateInfo.LatestVersion})",
                ToastStyle.Update);

            // Only desktop and mobile get an update button, and their toast is shown with a zero
            // hide timeout. Other platforms get a plain toast with a 15-second timeout.
            if (Platform.IsDesktop || Platform.IsMobile)
            {
                updateNotification.AddButton(new SimpleUitkDialog.ButtonDefinition(
                    SimpleUitkDialog.ButtonStyle.Highlight,
                    I18n.General.Get("updateButton"),
                    OpenUpdateScreenOrStore,
                    closeDialog: true));

                updateNotification.Show(hideTimeout: TimeSpan.Zero);
            }
            else
            {
                updateNotification.Show(hideTimeout: TimeSpan.FromSeconds(15));
            }
        }

        void IHandle<UpdateRequiredMessage>.Handle(UpdateRequiredMessage message)
        {
           // A required update always logs the user out.
           Logout();
        }

        void IHandle<ServerTimeSynchronizedMessage>.Handle(ServerTimeSynchronizedMessage message)
        {
            // Warns when the clock offset exceeds 55 minutes in either direction. For example, an
            // offset of -60 minutes gives an absolute value of 60 and shows the toast, while
            // exactly 55 does not.
            if (Math.Abs(message.Offset.TotalMinutes) > 55)
            {
                new Toast(I18n.Other.Get("netMultiplayerIncorrectTime"), ToastStyle.Warning).Show();
            }
        }

        void IHandle<TopScreenChanged>.Handle(TopScreenChanged message)
        {
            // Assets are released only when a screen is popped, not when one is pushed.
            if (!message.Pushed)
            {
                Resources.UnloadUnusedAssets();
            }
        }

        private IEnumerator UnloadUnusedAssetsInNextFrame()
        {
            yield return null;
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Passes the per-frame tick on to the user UI controller, which is created in Start.
        /// </summary>
        void Update()
        {
            userUIController.Update();
        }

        private void DeepLinkProcessorOnExternalDeepLinkReceived(Uri obj)
        {
            if (!loginManager.IsLogged)
            {
                platformMethods?.BringAppWindowToFront();
            }
        }

        /// <summary>
        /// IDs of the downloads paused on tvOS. They are kept until the app resumes, and the field
        /// is null when nothing is waiting to resume.
        /// </summary>
        private List<int> pausedVideoDownloads;

        private UserUIController userUIController;
        private PlatformMethods platformMethods;

        /// <summary>
        /// Runs only on tvOS. Pausing stores the IDs returned by PauseAllVideoDownloads. Resuming
        /// starts each stored download again without waiting, then clears the list so a second
        /// resume does nothing.
        /// </summary>
        private void OnApplicationPauseTvOs(bool pause)
        {

            if (!Platform.IsTvOs)
                return;

            if (pause)
            {
                pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
            }
            else
            {
                if (pausedVideoDownloads != null)
                {
                    foreach (int pausedId in pausedVideoDownloads)
                    {
                        routeVideoManager.ResumeVideoDownloadAsync(pausedId);
                    }

                    pausedVideoDownloads = null;
                }
            }
        }

        void IHandle<SelectedLanguageChangedMessage>.Handle(SelectedLanguageChangedMessage message)
        {
            // Rebuilds the dashboard, which clears the whole screen stack, so every screen is
            // recreated in the new language.
            ShowDashboard();
        }

        void IHandle<UserManagerDataClearedMessage>.Handle(UserManagerDataClearedMessage managerDataClearedMessage)
        {
            Logout();
        }

        void IHandle<FeatureFlagChangedMessage>.Handle(FeatureFlagChangedMessage message)
        {
            // Reacts only when the adaptive video resolution flag turns on. Turning it off leaves
            // the saved VideoAutoQuality setting unchanged.
            if (!message.Flag.IsFeatureFlag(FeatureFlag.AdaptiveVideoResolution)) return;
            if (!message.NewAsBool) return;
            
            appSettingsManager.Save(data => { data.VideoAutoQuality = true; });
        }
    }
}
