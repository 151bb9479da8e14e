/*
 * UI-side analytics contract. It has factories for screen-view and interaction collectors, senders
 * for tiles, views and screens, and Fire methods for UI Toolkit buttons, toggles and visual
 * elements. Its generic senders require a MonoBehaviour, and the addressable ones also require
 * IAddressableAnalyticView. The Fire methods return Tasks the caller can await.
 */
using PeldaRia.Analytics;
using PeldaRia.UI.Analytics.Basic;
using Sydenor.UI.Common.Content.SwimLane;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public interface IUiAnalyticsManager
    {
        ScreenViewAnalyticsEventDataCollector CreateViewDataCollector();
        InteractionAnalyticsEventDataCollector CreateInteractionDataCollector();

        void SendTileView(TileContainerView tileView);
        
        void SendView<T>(T addressableView) where T : MonoBehaviour, IAddressableAnalyticView;
        void SendScreenView(IAddressableViewAnalyticsData namedViewAnalyticsData);
        void SendScreenView(string name);

        /// <summary>
        /// interactionName and status default to null and viewNameInclude to false, so a call can
        /// pass only the view.
        /// </summary>
        void SendAddressableInteraction<T>(T view, string interactionName = null, string status = null,
            bool viewNameInclude = false)
            where T : MonoBehaviour, IAddressableAnalyticView;

        void SendInteraction<T>(T view, string interactionName = null, string status = null) where T : MonoBehaviour;

        Task Fire(string uiId, string interactionId);
        Task FireAnalytics(Button button, string analyticsName = null);
        Task FireAnalytics(Toggle toggle, bool newValue, string analyticsName = null);
        Task FireAnalytics(VisualElement ve, string analyticsName = null);
    }
}
