/*
 * Addresses the workout search screen with an empty parameter set; the static Any instance is one
 * shared parameterless address.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class SearchWorkoutsScreenAddress : BaseScreenAddress
    {
        public static readonly SearchWorkoutsScreenAddress Any = new SearchWorkoutsScreenAddress();

        public SearchWorkoutsScreenAddress() : base(ScreenType.SearchWorkoutsScreen, AddressParameters.Builder().Build()) { }
    }
}
