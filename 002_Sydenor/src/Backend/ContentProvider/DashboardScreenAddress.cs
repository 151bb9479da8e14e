using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Containers;

namespace Sydenor.Backend.ContentProvider
{
    public class DashboardScreenAddress : BaseScreenAddress
    {
        public const string ActiveTabParamName = "active-tab";
        
        public DashboardScreenTab ActiveTab { get; }

        /// <summary>
        /// The active tab is stored as an enum parameter, so it equals a string parameter holding
        /// the tab name.
        /// </summary>
        public DashboardScreenAddress(DashboardScreenTab activeTab)
            : base(ScreenType.DashboardScreen, AddressParameters.Builder()
                .Add(ActiveTabParamName, activeTab)
                .Build())
        {
            ActiveTab = activeTab;
        }

        private DashboardScreenAddress() : base(ScreenType.DashboardScreen, AddressParameters.Empty)
        {
            // Keep this constructor private to prevent using it outside of 'Any' instance,
            // in order to prevent possibly wrong configuration use of the address.

            // Useful for templates identified by component path only.
        }

        /// <summary>
        /// The parameterless template leaves ActiveTab at its default, so it must not be read as a
        /// real tab.
        /// </summary>
        public static readonly DashboardScreenAddress Any = new DashboardScreenAddress();
    }
}
