/*
 * Generic overlay screen that hosts one filter panel of type TPanel. The panel is at most 1280
 * wide and pinned to the screen's right edge. Awake adds an OverlayScreenController and gets the
 * analytics factory from IoC, and SetAddress uses both, so SetAddress must run after Awake.
 * Initialize creates the panel and routes its navigation requests and its submission back to the
 * screen. Submitting raises FilterSubmitted and then closes the overlay.
 */
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Views;
using PeldaRia.Analytics;
using PeldaRia.UI;
using UnityEngine;
using Color = UnityEngine.Color;

using IAnalyticsData = PeldaRia.Analytics.IAddressableViewAnalyticsData;
using IViewAnalyticDataFactory = Sydenor.Backend.AnalyticsNew.Common.IViewAnalyticDataFactory;

namespace Sydenor.UI.Common.Search.FilterPanel {
    public abstract class FilterOverlayScreen<TPanel> : OverlayScreenWithNavigation, IAddressableScreen, IScaling<DashboardScaling> where TPanel: FilterPanelView {
        private OverlayScreenController controller;
        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        private IAnalyticsData analyticsData;
        protected TPanel filtersPanelView;

        public IScreenAddress Address { get; private set; }

        public void SetAddress(IScreenAddress address) {
            Address = address;
            // Until an address is set, analyticsData is null and AnalyticPath reports null.
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(Address);
            controller.OnAddressChanged();
            NeedsLayoutChildren = true;
        }

        public override IAnalyticsData AnalyticPath => analyticsData;
        /// <summary>
        /// A public field that subscribers assign or combine with +=. It fires only on submit, not
        /// when the overlay is closed some other way.
        /// </summary>
        public System.Action FilterSubmitted;

        protected override void Awake() {
            base.Awake();
            controller = AddComponent<OverlayScreenController>();
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        protected override void Initialize() {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Overlay;
            CloseOnEscape = true;

            filtersPanelView = UIRect.Create<TPanel>(transform, "filtersPanelView");
            // The panel only flags that navigation is stale. The screen then rebuilds navigation
            // and hands it back through InnerNavigation.
            filtersPanelView.NeedsUpdateNavigation = () => { NeedsUpdateNavigation = true; };
            filtersPanelView.FilterSubmitted = OnSubmit;
        }

        protected override void Start() {
            base.Start();
            filtersPanelView.SetTitle(I18n.Get("SearchFilterPanelTitle"));
            // The panel's own close control closes the whole overlay.
            filtersPanelView.OnClose(Close);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // On a 1920-wide screen the panel is 1280 wide and its left edge sits at 640. On a
            // screen 1000 wide it fills the full width.
            filtersPanelView.Size = new Vector2(Mathf.Min(1280, Width), Height);
            filtersPanelView.Right = Width;
        }

        private void OnSubmit() {
            // Listeners run before Close, while the overlay is still open.
            FilterSubmitted?.Invoke();
            Close();
        }

        protected override void InnerNavigation(UINavigation navigation) {
            filtersPanelView.UpdateNavigation(navigation);
        }
    }
}
