/*
 * Adds addressable-view data to a button's interaction analytics event. It finds the nearest
 * IAddressableAnalyticView at or above the button and records it with the button's parent
 * analytics path. When that view is not a Screen, its parent addressable view is recorded too.
 * Start fills this data once if a collector exists, Refresh can fill it again, and SendAnalytics
 * adds the button's name just before the base class sends.
 */
using PeldaRia.Analytics;
using PeldaRia.Analytics.Model;
using UnityEngine;

namespace Sydenor.UI.Sys.RemoteAnalytics {
    public class AnalyticsComponentAddressableButton : AnalyticsComponentButton {
        private void Start() {
            // SetEventData writes into the collector without checking it for null, so Start does
            // nothing when there is no collector.
            if (InteractionEventDataCollector == null) {
                return;
            }

            Refresh();
        }

        /// <summary>
        /// Public so the event data can be filled again after Start; the caller must make sure
        /// InteractionEventDataCollector is not null, because this path does not check it.
        /// </summary>
        public void Refresh() {
            var addressableAnalyticView = GetAddressableView();

            SetEventData(addressableAnalyticView);
        }

        protected override void SendAnalytics() {
            if (InteractionEventDataCollector == null) {
                return;
            }

            InteractionEventDataCollector.WithButtonName(button.name);

            base.SendAnalytics();
        }

        private void SetEventData(IAddressableAnalyticView addressableAnalyticView) {
            // With no view in the hierarchy, or a view without a path, the collector is left as it
            // is.
            if (addressableAnalyticView == null || addressableAnalyticView.AnalyticPath == null) {
                return;
            }

            // for some buttons (like Play workout) analytic path can be directly defined in the parent object
            InteractionEventDataCollector.WithAddressable(addressableAnalyticView,
                                                          button.transform.GetParentAnalyticsPath(3));
            // if addressable's view is not root element, need to update also parent addressable object for analytic event
            if (addressableAnalyticView.AnalyticPath.AnalyticViewType !=
                AnalyticsComponentType.Screen) {
                // The cast requires the view to be a component, which holds here because it was
                // found with GetComponentInParent.
                var parentAddressable = ((MonoBehaviour) addressableAnalyticView).GetParentAddressableAnalyticsView();
                InteractionEventDataCollector.WithParentAddressable(parentAddressable);
            }
        }

        private IAddressableAnalyticView GetAddressableView() {
            // GetComponentInParent also checks the button's own GameObject before walking up the
            // parents.
            return button.GetComponentInParent<IAddressableAnalyticView>();
        }
    }
}
