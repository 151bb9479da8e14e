/*
 * Concrete screen address, either with no parameters for a given screen type or wrapping an
 * existing address through the base class's screen checks.
 */
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Containers;
using PeldaRia.Utils;

namespace Sydenor.Backend.ContentProvider
{
    public sealed class BasicScreenAddress : BaseScreenAddress
    {
        public BasicScreenAddress(ScreenType screen)
            : base(screen, AddressParameters.Empty)
        {
        }

        public BasicScreenAddress(IAddressable address)
            : base(address)
        {
        }

        public BasicScreenAddress(IAddressable address, ScreenType screenType) : base(address, screenType)
        {
        }
    }
}
