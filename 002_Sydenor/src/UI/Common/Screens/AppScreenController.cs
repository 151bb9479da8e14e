/*
 * Resolves the logging, analytics and messaging services from the IoC container on Awake and keeps
 * them for subclasses. On each OnAppear it passes the crash-handler screen name to the logging
 * manager and sends a screen-view analytics event under the object's name. The crash-handler name
 * starts as the game object's name, and subclasses can replace it or override how the screen view
 * is reported.
 */
using Sydenor.Backend.Logging;
using PeldaRia.UI.Controller;
using Caliburn.Micro;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Common.Screens
{
    public class AppScreenController : ScreenControllerBase
    {
        protected ILoggingManager loggingManager;
        protected IUiAnalyticsManager uiAnalyticsManager;
        protected IEventAggregator messenger;

        string crashHandlerScreenName;

        protected ScreenStack ScreensController => UIController.Instance.ScreenStack;

        protected override void Awake()
        {
            base.Awake();
            loggingManager = IoC.Get<ILoggingManager>();
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
            messenger = IoC.Get<IEventAggregator>();
            crashHandlerScreenName = name;
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            loggingManager.SetScreenName(crashHandlerScreenName);
            SendScreenViewAnalytics();
        }

        protected virtual void SendScreenViewAnalytics()
        {
            uiAnalyticsManager.SendScreenView(name);
        }

        protected void SetCrashHandlerScreenName(string screenName)
        {
            // A null argument makes later appearances fall back to the object name, but the
            // logging manager is given the raw argument straight away, so null is forwarded at
            // once.
            crashHandlerScreenName = screenName ?? name;
            loggingManager.SetScreenName(screenName);
        }

        protected override void SingleInheritanceCertainty()
        {
        }
    }
}
