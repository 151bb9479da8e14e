/*
 * Hosts a route filter panel in the shared filter overlay. The user's unit system is read from the
 * profile in Awake and passed to the panel in Initialize. Filter data goes in and out of the panel
 * through the two forwarding members.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Search.FilterPanel;
using PeldaRia.Utils.Units;

#nullable enable

namespace Sydenor.UI.Route.Search.FilterPanel
{
    public class RouteFilterOverlayScreen : FilterOverlayScreen<RouteFilterPanelView>
    {
        UnitSystem unitSystem;
        
        protected override void Awake()
        {
            base.Awake();
            unitSystem = IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
        }

        protected override void Initialize()
        {
            base.Initialize();
            filtersPanelView.UnitSystem = unitSystem;
        }

        public RouteFilterData FilterData => filtersPanelView.FilterData;
        public void SetFilterData(RouteFilterData data, RouteFilterSetup setup) => filtersPanelView.SetData(data, setup);
    }
}
