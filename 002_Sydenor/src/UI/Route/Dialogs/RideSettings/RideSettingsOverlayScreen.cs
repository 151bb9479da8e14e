/*
 * Overlay screen that shows the ride settings panel as a 960-wide strip along the right edge.
 * Awake adds the screen controller and gets the analytics factory. Initialize creates the panel,
 * and Start sets its title and close action. SetAddress must receive a RideSettingsScreenAddress;
 * it then refreshes analytics data, notifies the controller and passes the route id to the panel.
 * Navigation requests from the panel are forwarded to the screen, which delegates building the
 * navigation back to the panel.
 */
using Sydenor.Backend.Translation;
using System;

using Caliburn.Micro;

using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;

using PeldaRia.Analytics;
using PeldaRia.UI;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    public class RideSettingsOverlayScreen : OverlayScreenWithNavigation, IAddressableScreen, IHighResScreen
    {
        private RideSettingsPanelView rideSettingsPanelView;
        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        /// <summary>
        /// Stays null until SetAddress runs, so AnalyticPath returns null before then.
        /// </summary>
        private IAddressableViewAnalyticsData analyticsData = null;
        public IScreenAddress Address { get; private set; }
        
        private OverlayScreenController controller; 

        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<OverlayScreenController>();
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Overlay;
            CloseOnEscape = true;

            rideSettingsPanelView = UIRect.Create<RideSettingsPanelView>(transform, "rideSettingsPanelView");
            // Forwards the panel's navigation requests to this screen's own flag, so navigation is
            // rebuilt through InnerNavigation.
            rideSettingsPanelView.NeedsUpdateNavigation = () =>
            {
                NeedsUpdateNavigation = true;
            };
        }

        protected override void Start()
        {
            base.Start();
            rideSettingsPanelView.SetTitle(I18n.Get("RideSettingsOverlayTitleLabel"));
            rideSettingsPanelView.OnClose(Close);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The panel is fixed at 960 wide, takes the full screen height and is pinned to the
            // right edge.
            rideSettingsPanelView.Size = new UnityEngine.Vector2(960, Height);
            rideSettingsPanelView.Right = Width;
        }

        public void SetAddress(IScreenAddress address)
        {
            // Any other address type throws ArgumentOutOfRangeException before any state changes.
            if(address is not RideSettingsScreenAddress rideSettingsPanelAddress) throw new ArgumentOutOfRangeException(nameof(address), $"For {GetType().Name} is expected address of {nameof(RideSettingsScreenAddress)}");
            Address = address;
            // analyticsData is assigned before the controller is told about the change, so
            // AnalyticPath already reflects the new address when OnAddressChanged runs.
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(Address);
            controller.OnAddressChanged();
            rideSettingsPanelView.Controller.Set(rideSettingsPanelAddress.RouteId);
            // The panel's analytics path is this screen's address extended with the panel's
            // component name.
            rideSettingsPanelView.AnalyticPath = new ViewAddressableViewAnalyticsData(Address.WithComponent(nameof(RideSettingsPanelView)).Path);
            NeedsLayoutChildren = true;
        }

        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;

        protected override void InnerNavigation(UINavigation navigation)
        {
            rideSettingsPanelView.UpdateNavigation(navigation);
        }
    }
}
