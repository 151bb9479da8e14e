/*
 * Builds a screen address of type RideSettingsScreen with empty parameters.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class SearchPanelScreenAddress : BaseScreenAddress
    {
        public SearchPanelScreenAddress() : base(ScreenType.RideSettingsScreen, AddressParameters.Empty) { }
    }
}
