/*
 * Search routes screen address, parameterless by default, with a protected constructor through
 * which derived types attach parameters; Any is a shared parameterless instance.
 */
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Containers;


namespace Sydenor.Backend.ContentProvider
{
    public class SearchRoutesScreenAddress : BaseScreenAddress
    {
        public SearchRoutesScreenAddress()
            : base(ScreenType.SearchRoutesScreen, AddressParameters.Builder().Build())
        {
        }

        protected SearchRoutesScreenAddress(AddressParameters parameters)
            : base(ScreenType.SearchRoutesScreen, parameters)
        {
        }

        public static readonly SearchRoutesScreenAddress Any = new SearchRoutesScreenAddress();
    }
}
