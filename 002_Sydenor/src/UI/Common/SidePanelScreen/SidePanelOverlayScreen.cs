/*
 * Overlay screen that hosts a panel of type T 960 units wide, docked to the right edge at full
 * height. Awake adds the overlay controller and fetches the analytics factory. Initialize creates
 * the panel hidden and turns its navigation requests into the screen's NeedsUpdateNavigation flag.
 * Start connects the panel's close button to Close, LayoutChildren sizes and shows the panel, and
 * InnerNavigation hands the navigation to it.
 */
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.Analytics;
using PeldaRia.UI;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Common.SidePanelScreen
{
    public class SidePanelOverlayScreen<T> : OverlayScreenWithNavigation, IScaling<DashboardScaling>, IScaling where T : UIRect, IPanelView
    {
        private const float PanelWidth = 960;
        protected IViewAnalyticDataFactory viewAnalyticDataFactory;
        /// <summary>
        /// Returned by AnalyticPath.
        /// </summary>
        protected IAddressableViewAnalyticsData analyticsData;
        protected T PanelView { get; private set; }
        protected OverlayScreenController controller;

        protected override void Awake()
        {
            base.Awake();
            controller = AddComponent<OverlayScreenController>();
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Overlay;
            CloseOnEscape = true;
            PanelView = Create<T>(transform, nameof(PanelView));
            PanelView.Width = PanelWidth;
            PanelView.NeedsUpdateNavigation = () => NeedsUpdateNavigation = true;
            // Stays hidden until LayoutChildren has given it its height and right-edge position.
            PanelView.Active = false;
        }

        protected override void Start()
        {
            base.Start();
            // Hooked in Start, after Initialize has created the panel and its close button.
            PanelView.OnClose(Close);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            PanelView.Height = Height;
            PanelView.Right = Width;
            PanelView.Active = true;
        }

        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;

        protected override void InnerNavigation(UINavigation navigation)
        {
            PanelView.UpdateNavigation(navigation);
        }
    }
}
