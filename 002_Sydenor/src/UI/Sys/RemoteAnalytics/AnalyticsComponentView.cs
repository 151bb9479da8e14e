/*
 * Requires a UIView on the same object and builds display events typed as View under a given view
 * name.
 */
using PeldaRia.UI.Analytics.Basic;
using System;
using PeldaRia.UI;

namespace Sydenor.UI.Sys.RemoteAnalytics {
    public class AnalyticsComponentView : AnalyticsComponentBase {
        protected override void Awake() {
            base.Awake();

            // Awake throws when the object has no UIView.
            if (GetComponent<UIView>() == null) {
                throw new NullReferenceException($"button not found {gameObject.name} {GetType()}");
            }
        }

        public ScreenViewAnalyticsEventDataCollector GetViewTypeAnalyticEvent(string viewName) {
            var screenDisplayEvent = GetElementDisplayAnalyticCollector();
            screenDisplayEvent
                .WithName(viewName)
                .WithType(global::PeldaRia.Analytics.Model.AnalyticsComponentType.View);

            // The collector itself is returned after the chained calls set its name and type.
            return screenDisplayEvent;
        }
    }
}
