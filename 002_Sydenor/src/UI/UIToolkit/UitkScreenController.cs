/*
 * Companion behaviour that UitkScreen adds to the same GameObject. It reports the current screen
 * name to the logging manager, sends a screen-view analytics event when the screen appears, and
 * keeps a message subscription from OnAppear until OnClose.
 */
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.UIToolkit
{
    public class UitkScreenController : MonoBehaviour
    {
        protected static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
     
        protected UitkScreen baseScreen;
        private string crashHandlerScreenName;

        protected IEventAggregator messenger;
              
        protected ILoggingManager loggingManager;
        protected IUiAnalyticsManager uiAnalyticsManager;
        
        /// <summary>
        /// Relies on Unity's null overload, which reports a destroyed GameObject as null.
        /// </summary>
        public bool IsDestroyed => gameObject == null;

        protected virtual void Awake()
        {
            baseScreen = GetComponent<UitkScreen>();

            messenger = IoC.Get<IEventAggregator>();

            loggingManager = IoC.Get<ILoggingManager>();
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
            crashHandlerScreenName = name;
        }

        public virtual void OnAppear(bool pushed)
        {
            loggingManager.SetScreenName(crashHandlerScreenName);
            SendScreenViewAnalytics();

            // Only controllers that implement IHandle subscribe, and OnClose removes the
            // subscription.
            if (this is IHandle)
                messenger?.SubscribeBeginOnUIThread(this);
        }

        public virtual void OnClose()
        {
            messenger?.Unsubscribe(this);
        }
        
        protected void SetCrashHandlerScreenName(string screenName)
        {
            crashHandlerScreenName = screenName ?? name;
            loggingManager.SetScreenName(screenName);
        }

        public void SetScreenAddress(IScreenAddress address)
        {
            var asString = address.ScreenType.ToString();
            // The type is appended only when it differs from the GameObject name. For example, a
            // screen named "Shop" with type Shop gives "Shop", while type Store gives "Shop(type
            // Store)".
            var screenTypeInfo = asString == baseScreen.name ? baseScreen.name :  $"{baseScreen.name}(type {asString})";
            SetCrashHandlerScreenName($"{screenTypeInfo}: {address:C}");
        }

        protected void SendScreenViewAnalytics()
        {
            uiAnalyticsManager.SendScreenView(baseScreen.ScreenAnalytics);
        }
    }
}
