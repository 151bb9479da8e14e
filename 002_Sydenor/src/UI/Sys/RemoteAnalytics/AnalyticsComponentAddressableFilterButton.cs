/*
 * Adds the filter button's on/off state to the interaction event, then passes on to the
 * addressable button's sending logic.
 */
using Sydenor.UI.Common.Search;

namespace Sydenor.UI.Sys.RemoteAnalytics {
    public class AnalyticsComponentAddressableFilterButton : AnalyticsComponentAddressableButton {
        private SearchFilterButtonView filterButton;
        
        protected override void Awake() {
            base.Awake();
            // Stays null when no SearchFilterButtonView is on this object; the event is then sent
            // without a status.
            filterButton =GetComponent<SearchFilterButtonView>();
        }

        protected override void SendAnalytics() {
            if (InteractionEventDataCollector == null) {
                return;
            }
            
            if(filterButton != null) {
                // The status is read at send time, so it reflects Selected as it is at that
                // moment.
                InteractionEventDataCollector.WithButtonStatus(filterButton.Selected ? "on" : "off");
            }

            base.SendAnalytics();
        }
    }
}
