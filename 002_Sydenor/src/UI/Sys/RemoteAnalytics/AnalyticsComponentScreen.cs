/*
 * Requires a BaseScreen on the same object and builds display events typed as Screen under a given
 * element name.
 */
using PeldaRia.UI.Analytics.Basic;
using System;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Sys.RemoteAnalytics {
    public class AnalyticsComponentScreen : AnalyticsComponentBase {
        private BaseScreen uiScreen;

        protected override void Awake() {
            base.Awake();
            // Awake throws when the object has no BaseScreen.
            uiScreen = GetComponent<BaseScreen>();

            if (uiScreen == null) {
                throw new NullReferenceException($"button not found {gameObject.name} {GetType()}");
            }
        }

        public ScreenViewAnalyticsEventDataCollector GetElementDisplayAnalyticEvent(string elementName) {
            var screenDisplayEvent = GetElementDisplayAnalyticCollector();
            // A new collector on each call, named and typed before it is returned for the caller
            // to send.
            return screenDisplayEvent.WithName(elementName).WithType(global::PeldaRia.Analytics.Model.AnalyticsComponentType.Screen);
        }
    }
}
