/*
 * Gives a parameterless screen address for whichever screen type the caller passes.
 */
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Containers;

namespace Sydenor.Backend.ContentProvider
{
    public class SortingScreenAddress : BaseScreenAddress
    {
        public SortingScreenAddress(ScreenType screenType)
            : base(screenType, AddressParameters.Builder()
                .Build())
        {
        }
    }
}
